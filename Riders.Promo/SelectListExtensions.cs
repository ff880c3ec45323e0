/*
 * Extension forms of SelectListFactory: one forwards any sequence with its selectors, the other
 * turns an enum's member names into select list items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Mvc;

namespace Riders.Promo
{
    public static class SelectListExtensions
    {
        public static IEnumerable<SelectListItem> BuildList<T>(this IEnumerable<T> items, Func<T, string> text, Func<T, string> value = null, Func<T, bool> selected = null)
        {
            return SelectListFactory.BuildList(items, text, value, selected);
        }

        /// <summary>
        /// Only the runtime type matters, so any member gives the full list; e.g. a member
        /// Some_Name = 2 becomes Text "Some Name" and Value "2".
        /// </summary>
        public static IEnumerable<SelectListItem> BuildList(this Enum enumType)
        {
            var type = enumType.GetType();
            return Enum.GetNames(type).BuildList(
                x => x.Replace("_", " "),
                x => ((int)Enum.Parse(type, x)).ToString(CultureInfo.InvariantCulture));
        }
    }
}
