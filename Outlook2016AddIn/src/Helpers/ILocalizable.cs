/*
 * Lets an object switch to another culture while running.
 */
using System.Globalization;
namespace Outlook2016AddIn.Helpers
{
    interface ILocalizable
    {
        void ChangeCulture(CultureInfo culture);
    }
}
