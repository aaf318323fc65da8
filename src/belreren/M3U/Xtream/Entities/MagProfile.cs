/*
 * Deserialized profile with two message strings. id and status are nullable ints, so a missing
 * value can be told apart from zero.
 */
using System;

namespace belreren.M3U.Xtream.Entities
{
    public class MagProfile
    {
        public string block_msg { get; set; }

        public string msg { get; set; }

        public Nullable<int> id { get; set; }

        public Nullable<int> status { get; set; }
    }
}
