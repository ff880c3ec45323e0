/*
 * Builds MVC SelectListItem sequences from items and selector delegates. Both overloads return
 * deferred queries, so the delegates run again each time the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Riders.Promo
{
    public static class SelectListFactory
    {
        public static IEnumerable<SelectListItem> BuildList<T>(IEnumerable<T> items, Func<T, string> text, Func<T, string> value = null, Func<T, bool> selected = null)
        {
            return
                from x in items
                select new SelectListItem
                {
                    // Value falls back to the text selector and Selected to false; e.g. items "a"
                    // and "b" with an upper-casing text give Text and Value "A" and "B".
                    Text = text(x),
                    Value = value == null ? text(x) : value(x),
                    Selected = selected != null && selected(x)
                };
        }

        /// <summary>
        /// The delegate builds each whole item, including its selection state.
        /// </summary>
        public static IEnumerable<SelectListItem> BuildList<T>(IEnumerable<T> items, Func<T, SelectListItem> func)
        {
            return items.Select(func);
        }
    }
}
