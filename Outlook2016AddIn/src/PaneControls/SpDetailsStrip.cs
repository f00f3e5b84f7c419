/*
 * Hosts a details pane whose sections are services, reply/forward/copy restrictions, recall,
 * scheduled recall and tracking, and shows, hides or disables them according to an
 * EmailDetailsStateEnum value. Callers set the value through State or the generic Init, and the
 * setter runs OnStateChanged only when the value really changes. The constructor builds the
 * designer layout, sizes the calendar icons from the date picker, and then applies fonts and
 * colours from SettingsManager. When the scale changes, the controls are rescaled recursively and
 * the calendar icons are rebuilt to match.
 */
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Outlook2016AddIn.PaneControls
{
    public partial class SpDetailsStrip : SpBasePane, IInitablePane<EmailDetailsStateEnum>
    {
        #region consts 
        /// <summary>
        /// Ratio of the calendar icon to its square button, applied in InitCalendarImages.
        /// </summary>
        const float ICON_SCALE = 0.6956522f;
        #endregion

        #region fields 
        /// <summary>
        /// Starts as CreateNew, so calling Init(CreateNew) on a new strip leaves State unchanged
        /// and runs no OnStateChanged; the sections keep the visibility set by the designer.
        /// </summary>
        EmailDetailsStateEnum state = EmailDetailsStateEnum.CreateNew;
        #endregion

        #region interface 
        public EmailDetailsStateEnum State
        {
            get
            {
                return state;
            }
            set
            {
                // The equality check means that setting the same state twice does not rerun the
                // section toggling.
                if ( state != value )
                {
                    state = value;
                    OnStateChanged();
                }
            }
        }
        /// <summary>
        /// Hides the base property so that the designer lists it, and calls Refresh after each
        /// write so the strip is redrawn at the new scale.
        /// </summary>
        [Browsable( true )]
        public new float ScaleFactor
        {
            get
            {
                return base.ScaleFactor;
            }
            set
            {
                base.ScaleFactor = value;
                Refresh();
            }
        }
        #endregion

        #region code 
        /// <summary>
        /// Конструктор
        /// </summary>
        public SpDetailsStrip()
        {
            InitializeComponent();
            // Инициализируем изображения, повторяющие шкалирование категорий
            InitCalendarImages();
            // Применяем настройки из сетапа.
            OnCustomDesigner();
        }
        /// <summary>
        /// Инициализируем изображения, повторяющие шкалирование категорий
        /// </summary>
        void InitCalendarImages()
        {
            // The button is made square with the date picker's height, so this call must come
            // after dtpDate has its final (scaled) height.
            btnCalendar.Size = new Size( dtpDate.Height, dtpDate.Height );
            ilstCalendarImages.ImageSize = Size.Ceiling( CommonTypes.Scaled( btnCalendar.Size, ICON_SCALE ) );
            // Both keyed images are cleared and added again from resources, so the icons are
            // redrawn at the new ImageSize and btnCalendar can still find the "calendar_enabled"
            // and "calendar_disabled" keys.
            ilstCalendarImages.Images.Clear();
            ilstCalendarImages.Images.Add( "calendar_enabled", Resources.calendar_enabled );
            ilstCalendarImages.Images.Add( "calendar_disabled", Resources.calendar_disabled );
        }
        /// <summary>
        /// Освобождаем ресурсы
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The IsDisposed check keeps a second Dispose call from disposing components again,
            // and drawing is suspended before the child components are released.
            if ( !IsDisposed && disposing )
            {
                CommonTypes.SuspendDrawing( this );

                if ( components != null )
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Only the state-taking Init is supported here; the plain interface Init always throws.
        /// </summary>
        void IInitablePane.Init()
        {
            throw new NotSupportedException();
        }
        void IInitablePane<EmailDetailsStateEnum>.Init( EmailDetailsStateEnum state )
        {
            State = state;
        }
        /// <summary>
        /// Обновляем дизайн
        /// </summary>
        protected override void OnCustomDesigner()
        {
            // Check images
            SettingsExt.UpdateResources( chkCopy );
            SettingsExt.UpdateResources( chkForward );
            SettingsExt.UpdateResources( chkReply );

            // Заголовки блоков
            lblRecallTitle.Font = SettingsManager.Font_H2Semibold;
            lblScheduledRecallTitle.Font = SettingsManager.Font_H2Semibold;
            lblTrackingTitle.Font = SettingsManager.Font_H2Semibold;
            // Календарь 
            btnCalendar.BackColor = SettingsManager.Clr_Background_Btn_Enabled;

            lblHeader.Font = SettingsManager.Font_H2Bold;
            lblServicesTitle.Font = SettingsManager.Font_H2Semibold;
            lblRestrictionsTitle.Font = SettingsManager.Font_H2Semibold;
            lblHeader.ForeColor = SettingsManager.Clr_Secured_Background;

            // The base call comes last, after this strip's own fonts and colours have been set.
            base.OnCustomDesigner();
        }
        /// <summary>
        /// Вызывается при изменении масштабирования.
        /// </summary>
        /// <param name="prevScale"></param>
        protected override void OnScaleFactorChanged( float prevScale )
        {
            base.OnScaleFactorChanged( prevScale );

            // Records the icon size before rescaling, so the code can tell afterwards whether
            // SetScaled already resized the image list.
            Size calendarIconSize = ilstCalendarImages.ImageSize;

            // Масштабируем рекурсивно
            CommonTypes.SetScaled( this, ScaleFactor, prevScale );

            // Icons are rebuilt only when the recursive scaling left ImageSize as it was, so they
            // are not resized twice.
            if ( ilstCalendarImages.ImageSize == calendarIconSize )
            {
                // Масштабируем иконки 
                InitCalendarImages();
            }
        }
        /// <summary>
        /// Returns scalable controls.
        /// </summary>
        public override IEnumerable<Control> GetScalableChilds()
        {
            // Only the header and the five section titles are returned; the checkboxes, buttons
            // and pickers are not in this list.
            return new Control[]
            {
                lblHeader,
                lblServicesTitle,
                lblRestrictionsTitle,
                lblRecallTitle,
                lblScheduledRecallTitle,
                lblTrackingTitle
            };
        }
        protected override void OnResize( EventArgs e )
        {
            // The table is given the strip's width before the base handler runs, so the layout
            // that follows uses the new width.
            tlpMain.Width = Width;
            base.OnResize( e );
        }

        #endregion

        #region events handlers 
        /// <summary>
        /// Событие при нажатии на кнопку "Add account"
        /// </summary>
        private void btnAddAccount_Click( object sender, EventArgs e )
        {
            // Starts as null and is passed by ref; the value RegisterAndAddAccount leaves in it is
            // not used afterwards.
            IAccountInfo accountInfo = null;
            // Register account and add account info
            Globals.ThisAddIn.RegisterAndAddAccount( ref accountInfo );
        }
        private void OnStateChanged()
        {
            // For example, ViewSender hides services and locks the restriction checkboxes, but
            // shows recall, scheduled recall and tracking. ViewReciever leaves only the header and
            // the disabled checkboxes. Any other value changes nothing.
            switch ( State )
            {
                case EmailDetailsStateEnum.CreateNew:
                    // Services
                    ShowServices( true );
                    // Restrictions
                    EnableRestrictions( true );
                    // Recall
                    ShowRecall( false );
                    // ScheduledRecall 
                    ShowScheduledRecall( true );
                    // Tracking 
                    ShowTracking( false );
                    break;
                case EmailDetailsStateEnum.CreateResponce:
                    // Services
                    ShowServices( false );
                    // Restrictions
                    EnableRestrictions( true );
                    // Recall
                    ShowRecall( false );
                    // ScheduledRecall 
                    ShowScheduledRecall( true );
                    // Tracking 
                    ShowTracking( false );
                    break;
                case EmailDetailsStateEnum.ViewReciever:
                    // Services
                    ShowServices( false );
                    // Restrictions
                    EnableRestrictions( false );
                    // Recall
                    ShowRecall( false );
                    // ScheduledRecall 
                    ShowScheduledRecall( false );
                    // Tracking
                    ShowTracking( false );
                    break;
                case EmailDetailsStateEnum.ViewSender:
                    // Services
                    ShowServices( false );
                    // Restrictions
                    EnableRestrictions( false );
                    // Recall
                    ShowRecall( true );
                    // ScheduledRecall 
                    ShowScheduledRecall( true );
                    // Tracking 
                    ShowTracking( true );
                    break;
                default:
                    break;
            }
        }
        void ShowTracking( bool visible )
        {
            // Each Show method toggles a section title together with that section's controls, so a
            // title is never shown without its content.
            lblTrackingTitle.Visible = visible;
            swpTrackingControl1.Visible = visible;
        }
        void ShowRecall( bool visible )
        {
            lblRecallTitle.Visible = visible;
            btnRecall.Visible = visible;
        }
        void ShowScheduledRecall( bool visible )
        {
            lblScheduledRecallTitle.Visible = visible;
            lblScheduledRecallInfo.Visible = visible;
            pnlScheduleRecallDate.Visible = visible;
            btnSetRecallDate.Visible = visible;
        }
        void ShowServices( bool visible )
        {
            lblServicesTitle.Visible = visible;
            flpServices.Visible = visible;
            btnAddAccount.Visible = visible;
        }
        /// <summary>
        /// The restriction checkboxes stay visible in every state; only their Enabled flag changes,
        /// so their checked values can still be seen in view states.
        /// </summary>
        void EnableRestrictions( bool enabled )
        {
            chkReply.Enabled = enabled;
            chkForward.Enabled = enabled;
            chkCopy.Enabled = enabled;
        }
        #endregion
    }
}
