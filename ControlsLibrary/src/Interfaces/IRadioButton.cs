/*
 * Contract for a themed radio-style control with colors, text spacing, border, selection state and
 * a SelectChanged event, which is also disposable.
 */
using ControlsLibrary.Controls;
using System;
using System.Drawing;

namespace ControlsLibrary.Interfaces
{
    public interface IRadioButton : IProviderInfo, IDisposable
    {
        event EventHandler SelectChanged;
        ThemeEnum Theme { get;set; }
        Color BackColor { get; set;}
        Color ForeColor { get; set;}
        /// <summary>
        /// Checked has no setter here, so callers change selection through SelectState.
        /// </summary>
        bool Checked { get;}
        TriSelectEnum SelectState { get; set; }        
        int TextDisiance { get; set; }
        Color DescriptionColor { get; set; }
        Color BorderColor { get; set; }
    }
}
