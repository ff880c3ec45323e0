/*
 * Turns any sequence into SelectListItem entries for MVC dropdowns, either through a
 * caller-supplied mapper or through text, value and selected selectors. The extension methods
 * forward to the factory. Results are lazy Select projections, so the selectors run again each
 * time the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Riders.Header {
    public static class SelectListFactory {
        public static IEnumerable<SelectListItem> BuildList<T>(IEnumerable<T> items, Func<T, SelectListItem> func) {
            return items.Select(func);
        }

        public static IEnumerable<SelectListItem> BuildList<T>(IEnumerable<T> items, Func<T, string> text, Func<T, string> value = null, Func<T, bool> selected = null) {
            return items.Select(x => new SelectListItem {
                Text = text(x),
                Value = value == null ? text(x) : value(x),
                Selected = selected != null && selected(x)
            });
        }
    }

    public static class SelectListExtensions {
        public static IEnumerable<SelectListItem> BuildList<T>(this IEnumerable<T> items, Func<T, string> text, Func<T, string> value = null, Func<T, bool> selected = null) {
            return SelectListFactory.BuildList(items, text, value, selected);
        }

        public static IEnumerable<SelectListItem> BuildList(this Enum enumType) {
            var type = enumType.GetType();
            return Enum.GetNames(type)
                       .BuildList(x => x.Replace("_", " "), x => ((int)Enum.Parse(type, x)).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
