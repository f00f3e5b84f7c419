/*
 * Reapplies localized designer resources when the UI culture changes, both to the Office ribbons
 * of an explorer or inspector window and to Windows Forms control trees. The ribbon path sets the
 * thread's UI culture and applies resources by name to every tab, group and item. The control path
 * lets ILocalizable controls localize themselves. Otherwise it walks child controls depth-first,
 * applying each child's own resources or its parent's, with drawing suspended until the walk
 * finishes.
 */
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Outlook2016AddIn.Controls;

namespace Outlook2016AddIn.Helpers
{
  internal static class LocalizationHelper
  {
    /// <summary>
    /// Also changes the current thread's UI culture, so later resource lookups on this thread use
    /// it.
    /// </summary>
    private static void ChangeCulture(RibbonBase ri_Ribbon, CultureInfo culture)
    {
      Thread.CurrentThread.CurrentUICulture = culture;
      ComponentResourceManager resources = new ComponentResourceManager(ri_Ribbon.GetType());

      foreach (RibbonTab tab in ri_Ribbon.Tabs)
      {
        resources.ApplyResources(tab, tab.Name, culture);

        foreach (RibbonGroup gr in tab.Groups)
        {
          resources.ApplyResources(gr, gr.Name, culture);
          foreach (RibbonControl wl_Control in gr.Items)
          {
            resources.ApplyResources(wl_Control, wl_Control.Name, culture);
          }
        }
      }
    }

    /// <summary>
    /// A child without its own resources, detected by the missing '$this.Name' entry, falls back to
    /// the parent's manager. Grandchildren are applied before the child itself. A null culture
    /// applies resources for the current UI culture.
    /// </summary>
    private static void RecursiveApplyResources(CultureInfo culture, ComponentResourceManager baseResources, Control baseControl)
    {
      ILocalizable localizable = baseControl as ILocalizable;
      if (localizable != null)
      {
        // ILocalizable controls localize themselves here, and their children are still walked.
        localizable.ChangeCulture(culture);
      }

      foreach (Control control in baseControl.Controls)
      {
        ComponentResourceManager resources = new ComponentResourceManager(control.GetType());
        try
        {
          string txt = resources.GetString("$this.Name");
        }
        catch (MissingManifestResourceException)
        {
          resources = baseResources;
        }

        if (control.Controls.Count > 0 || control is ILocalizable)
        {
          RecursiveApplyResources(culture, resources, control);
        }

        if (culture != null)
        {
          resources.ApplyResources(control, control.Name, culture);
        }
        else
        {
          resources.ApplyResources(control, control.Name);
        }
      }
    }

    /// <summary>
    /// Only ribbons deriving from RibbonBase are localized; the thread culture changes as part of
    /// this.
    /// </summary>
    internal static void ChangeRibbonCulture(this Explorer explorer, CultureInfo newCulture)
    {
      foreach (Microsoft.Office.Tools.Ribbon.IRibbonExtension prm_Rb in Globals.Ribbons[explorer])
      {
        RibbonBase rb1 = prm_Rb as RibbonBase;
        if (rb1 != null)
        {
          ChangeCulture(rb1, newCulture);
        }
      }
    }

    internal static void ChangeRibbonCulture(this Inspector inspector, CultureInfo newCulture)
    {
      foreach (Microsoft.Office.Tools.Ribbon.IRibbonExtension prm_Rb in Globals.Ribbons[inspector])
      {
        RibbonBase rb1 = prm_Rb as RibbonBase;
        if (rb1 != null)
        {
          ChangeCulture(rb1, newCulture);
        }
      }
    }

    /// <summary>
    /// ILocalizable controls handle everything themselves and skip the resource walk. Other
    /// controls have their children applied, then '$this', then a custom designer pass for
    /// IBasePane, then a refresh. ResumeDrawing runs in finally, so a failing lookup does not leave
    /// drawing suspended.
    /// </summary>
    internal static void ChangeCulture(this Control control, CultureInfo culture)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control", "Control can not be [NULL]");
      }

      ILocalizable localizable = control as ILocalizable;
      if (localizable != null)
      {
        localizable.ChangeCulture(culture);
        return;
      }

      try
      {
        CommonTypes.SuspendDrawing(control);
        ComponentResourceManager resources = new ComponentResourceManager(control.GetType());

        RecursiveApplyResources(culture, resources, control);
        if (culture != null)
        {
          resources.ApplyResources(control, "$this", culture);
        }
        else
        {
          resources.ApplyResources(control, "$this");
        }

        IBasePane pane = control as IBasePane;
        if (pane != null)
        {
          pane.CustomDesigner();
        }

        control.Refresh();
      }
      finally
      {
        CommonTypes.ResumeDrawing(control);
      }
    }

    internal static void ChangeCulture(this IEnumerable<ILocalizable> localizables, CultureInfo culture)
    {
      foreach (ILocalizable localizable in localizables)
      {
        localizable.ChangeCulture(culture);
      }
    }
  }
}
