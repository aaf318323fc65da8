/*
 * Categories grouped by kind, where only the live list is mapped, as XtreamCategory items.
 */
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamCategories
    {
        public List<XtreamCategory> live { get; set; }
    }
}
