/*
 * Event arguments for a cancelable restrictions change, holding the new restriction value and its
 * direction; handlers can set the inherited Cancel flag.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.DataAnnotations;
using System.Web;

using ControlsLibrary;
using ControlsLibrary.Scalables;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Controls;
using ControlsLibrary.Helpers;

using ClientTypes;

using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.EmailDetails
{
	internal class RestrictionsChangingEventArgs : CancelEventArgs
	{
		internal RestrictionsEnum NewValue { get; }
		/// <summary>
		/// True when NewValue is being enabled, false when it is being disabled.
		/// </summary>
		internal bool Enabling { get; }

		internal RestrictionsChangingEventArgs(RestrictionsEnum newValue, bool enabling)
		{
			NewValue = newValue;
			Enabling = enabling;
		}
	}
}
