using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using ControlsLibrary.Interfaces;

namespace ControlsLibrary.Scalables
{
    /// <summary>
    /// Базовый класс форм, масштабируемых в рамках системы "СписоЧЕК"
    /// </summary>
    public class ScScalableForm : Form, IScalable
    {
        /// <summary>
        /// Starts at 1, which matches the DefaultValue attribute so the designer does not serialize
        /// an unchanged scale.
        /// </summary>
        private float scaleFactor = 1;

        #region Properties

        /// <summary>
        /// Масштаб, с которым инициализируется и отображается данный компонент
        /// </summary>
        [Browsable(false),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
         DefaultValue(typeof(float), "1")]
        public float ScaleFactor
        {
            get { return scaleFactor; }
            set
            {
                // Assigning the same value does nothing, so OnScaleFactorChanged fires only on a
                // real change and receives the old scale.
                if (scaleFactor != value)
                {
                    float prevScale = scaleFactor;
                    scaleFactor = value;
                    OnScaleFactorChanged(prevScale);
                }
            }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Событие, сообщающее об изменении масштаба
        /// </summary>
        protected virtual void OnScaleFactorChanged(float prevScale)
        { }

        /// <summary>
        /// Получить масштабируемые компоненты, являющиеся потомками текущего
        /// </summary>
        /// <returns>Итератор, обходяй масштабрируемые компоненты</returns>
        public virtual IEnumerable<Control> GetScalableChilds()
        {
            // The base form has no scalable children and returns null, not an empty sequence;
            // callers must check for null.
            return null;
        }

        #endregion
    }
}
