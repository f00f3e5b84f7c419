using System;
using System.Windows.Forms;

namespace ControlsLibrary.Interfaces
{
    /// <summary>
    /// Класс для хранения аргументов, передаваемых при изменении масштабного коэффицента
    /// </summary>
    public class ScaleChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="previousScale">Предыдущий масштаб</param>
        public ScaleChangeEventArgs(float previousScale)
        {
            // Holds the scale in effect before the change, so a handler can compute the ratio, for
            // example 1.5 / 1 = 1.5.
            PrevScale = previousScale;
        }

        /// <summary>
        /// Предыдущий масштаб
        /// </summary>
        public float PrevScale { get; }
    }
}
