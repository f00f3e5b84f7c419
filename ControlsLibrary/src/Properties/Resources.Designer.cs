namespace ControlsLibrary.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан оболочкой ResGen
    // с помощью такого средства, как ResXFileCodeGenerator.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ControlsLibrary.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_dark_checked {
            get {
                object obj = ResourceManager.GetObject("_16_cb_dark_checked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_dark_checked_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_cb_dark_checked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_dark_unchecked {
            get {
                object obj = ResourceManager.GetObject("_16_cb_dark_unchecked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_dark_unchecked_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_cb_dark_unchecked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_light_checked {
            get {
                object obj = ResourceManager.GetObject("_16_cb_light_checked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_light_checked_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_cb_light_checked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_light_unchecked {
            get {
                object obj = ResourceManager.GetObject("_16_cb_light_unchecked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_cb_light_unchecked_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_cb_light_unchecked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_dark_preselected {
            get {
                object obj = ResourceManager.GetObject("_16_rb_dark_preselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_dark_selected {
            get {
                object obj = ResourceManager.GetObject("_16_rb_dark_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_dark_selected_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_rb_dark_selected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_dark_unselected {
            get {
                object obj = ResourceManager.GetObject("_16_rb_dark_unselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_dark_unselected_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_rb_dark_unselected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_light_preselected {
            get {
                object obj = ResourceManager.GetObject("_16_rb_light_preselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_light_selected {
            get {
                object obj = ResourceManager.GetObject("_16_rb_light_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_light_selected_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_rb_light_selected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_light_unselected {
            get {
                object obj = ResourceManager.GetObject("_16_rb_light_unselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_rb_light_unselected_disabled {
            get {
                object obj = ResourceManager.GetObject("_16_rb_light_unselected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_angle_down {
            get {
                object obj = ResourceManager.GetObject("_1x_angle_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_angle_up {
            get {
                object obj = ResourceManager.GetObject("_1x_angle_up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_arrow_down {
            get {
                object obj = ResourceManager.GetObject("_1x_arrow_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_arrow_up {
            get {
                object obj = ResourceManager.GetObject("_1x_arrow_up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_seen_by_pc {
            get {
                object obj = ResourceManager.GetObject("_1x_seen_by_pc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_seen_by_phone {
            get {
                object obj = ResourceManager.GetObject("_1x_seen_by_phone", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_seen_screenshot {
            get {
                object obj = ResourceManager.GetObject("_1x_seen_screenshot", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_seen_screenshot_blocked {
            get {
                object obj = ResourceManager.GetObject("_1x_seen_screenshot_blocked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_status_delivered {
            get {
                object obj = ResourceManager.GetObject("_1x_status_delivered", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_status_denied {
            get {
                object obj = ResourceManager.GetObject("_1x_status_denied", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_status_seen {
            get {
                object obj = ResourceManager.GetObject("_1x_status_seen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _1x_status_sent {
            get {
                object obj = ResourceManager.GetObject("_1x_status_sent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap angle_down {
            get {
                object obj = ResourceManager.GetObject("angle_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap angle_up {
            get {
                object obj = ResourceManager.GetObject("angle_up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap arrow_down {
            get {
                object obj = ResourceManager.GetObject("arrow_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap arrow_up {
            get {
                object obj = ResourceManager.GetObject("arrow_up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_dark_checked {
            get {
                object obj = ResourceManager.GetObject("cb_dark_checked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_dark_checked_disabled {
            get {
                object obj = ResourceManager.GetObject("cb_dark_checked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_dark_unchecked {
            get {
                object obj = ResourceManager.GetObject("cb_dark_unchecked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_dark_unchecked_disabled {
            get {
                object obj = ResourceManager.GetObject("cb_dark_unchecked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_light_checked {
            get {
                object obj = ResourceManager.GetObject("cb_light_checked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_light_checked_disabled {
            get {
                object obj = ResourceManager.GetObject("cb_light_checked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_light_unchecked {
            get {
                object obj = ResourceManager.GetObject("cb_light_unchecked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cb_light_unchecked_disabled {
            get {
                object obj = ResourceManager.GetObject("cb_light_unchecked_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon16_tooltip_info {
            get {
                object obj = ResourceManager.GetObject("icon16_tooltip_info", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_dark_preselected {
            get {
                object obj = ResourceManager.GetObject("rb_dark_preselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_dark_selected {
            get {
                object obj = ResourceManager.GetObject("rb_dark_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_dark_selected_disabled {
            get {
                object obj = ResourceManager.GetObject("rb_dark_selected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_dark_unselected {
            get {
                object obj = ResourceManager.GetObject("rb_dark_unselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_dark_unselected_disabled {
            get {
                object obj = ResourceManager.GetObject("rb_dark_unselected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_light_preselected {
            get {
                object obj = ResourceManager.GetObject("rb_light_preselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_light_selected {
            get {
                object obj = ResourceManager.GetObject("rb_light_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_light_selected_disabled {
            get {
                object obj = ResourceManager.GetObject("rb_light_selected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_light_unselected {
            get {
                object obj = ResourceManager.GetObject("rb_light_unselected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap rb_light_unselected_disabled {
            get {
                object obj = ResourceManager.GetObject("rb_light_unselected_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap seen_by_pc {
            get {
                object obj = ResourceManager.GetObject("seen_by_pc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap seen_by_phone {
            get {
                object obj = ResourceManager.GetObject("seen_by_phone", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap seen_screenshot {
            get {
                object obj = ResourceManager.GetObject("seen_screenshot", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap seen_screenshot_blocked {
            get {
                object obj = ResourceManager.GetObject("seen_screenshot_blocked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap status_delivered {
            get {
                object obj = ResourceManager.GetObject("status_delivered", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap status_denied {
            get {
                object obj = ResourceManager.GetObject("status_denied", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap status_seen {
            get {
                object obj = ResourceManager.GetObject("status_seen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap status_sent {
            get {
                object obj = ResourceManager.GetObject("status_sent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
