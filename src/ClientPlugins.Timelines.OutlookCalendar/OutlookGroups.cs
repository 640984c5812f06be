/*
 * Keeps a list of groups with one designated default and resolves a calendar item's
 * semicolon-separated categories text to one of them. It also translates an Outlook color index in
 * the range 0 to 25 into a packed color value through ColorHelper. SetDefaultGroup must run before
 * GetGroup, because GetGroup throws while no default is set and falls back to the default whenever
 * nothing matches. Groups added directly through the inherited List methods are searched by
 * GetGroup too.
 */
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Being a List&lt;Group&gt;, the default group is stored as an ordinary element alongside any
    /// other groups added by callers.
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        // Handles everything related to group management

        private Group _defaultGroup;

        /// <summary>
        /// Stays null until SetDefaultGroup is first called.
        /// </summary>
        public Group DefaultGroup
        {
            get
            {
                return _defaultGroup;
            }
        }

        /// <summary>
        /// Swaps the default: the previous default is taken out of the list before the new one is
        /// stored and appended. On the first call _defaultGroup is null, so nothing is removed.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {            
            //this.Contains(_defaultGroup) only works with default implementation where
            //two different objects with the same display name won't be considered the same

            if (Contains(_defaultGroup))
                Remove(_defaultGroup);

            _defaultGroup = defaultGroup;
            // Appending puts the default among the groups GetGroup searches by display name.
            // Passing the current default again removes it and re-adds it at the end. A group
            // already added through the List methods ends up in the list twice.
            Add(_defaultGroup);
        }

        public static int MapOutlookColorToColor(int outlookColor)
        {
            // Each case builds one RGB color from three values looked up in ConstantValues by
            // index. The byte casts narrow each int to a single channel.
            switch (outlookColor)
            {
                case 0:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(4), (byte)ConstantValues.GetInt(5), (byte)ConstantValues.GetInt(6));
                case 1:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(7), (byte)ConstantValues.GetInt(8), (byte)ConstantValues.GetInt(9));
                case 2:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(10), (byte)ConstantValues.GetInt(11), (byte)ConstantValues.GetInt(12));
                case 3:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(13), (byte)ConstantValues.GetInt(14), (byte)ConstantValues.GetInt(15));
                case 4:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(16), (byte)ConstantValues.GetInt(17), (byte)ConstantValues.GetInt(18));
                case 5:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(19), (byte)ConstantValues.GetInt(20), (byte)ConstantValues.GetInt(21));
                case 6:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(22), (byte)ConstantValues.GetInt(23), (byte)ConstantValues.GetInt(24));
                case 7:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(25), (byte)ConstantValues.GetInt(26), (byte)ConstantValues.GetInt(27));
                case 8:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(28), (byte)ConstantValues.GetInt(29), (byte)ConstantValues.GetInt(30));
                case 9:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(31), (byte)ConstantValues.GetInt(8), (byte)ConstantValues.GetInt(32));
                case 10:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(33), (byte)ConstantValues.GetInt(34), (byte)ConstantValues.GetInt(35));
                case 11:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(33), (byte)ConstantValues.GetInt(36), (byte)ConstantValues.GetInt(23));
                case 12:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(37), (byte)ConstantValues.GetInt(38), (byte)ConstantValues.GetInt(39));
                case 13:
                    // Cases 13, 14 and 15 use one lookup value for all three channels.
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(40), (byte)ConstantValues.GetInt(40), (byte)ConstantValues.GetInt(40));
                case 14:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(41), (byte)ConstantValues.GetInt(41), (byte)ConstantValues.GetInt(41));
                case 15:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(42), (byte)ConstantValues.GetInt(42), (byte)ConstantValues.GetInt(42));
                case 16:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(43), (byte)ConstantValues.GetInt(44), (byte)ConstantValues.GetInt(45));
                case 17:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(32), (byte)ConstantValues.GetInt(46), (byte)ConstantValues.GetInt(47));
                case 18:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(48), (byte)ConstantValues.GetInt(49), (byte)ConstantValues.GetInt(50));
                case 19:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(51), (byte)ConstantValues.GetInt(52), (byte)ConstantValues.GetInt(3));
                case 20:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(53), (byte)ConstantValues.GetInt(15), (byte)ConstantValues.GetInt(54));
                case 21:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(55), (byte)ConstantValues.GetInt(56), (byte)ConstantValues.GetInt(57));
                case 22:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(58), (byte)ConstantValues.GetInt(59), (byte)ConstantValues.GetInt(60));
                case 23:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(61), (byte)ConstantValues.GetInt(62), (byte)ConstantValues.GetInt(63));
                case 24:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(64), (byte)ConstantValues.GetInt(65), (byte)ConstantValues.GetInt(66));
                case 25:
                    return ColorHelper.RgbValuesToColor((byte)ConstantValues.GetInt(67), (byte)ConstantValues.GetInt(68), (byte)ConstantValues.GetInt(37));
                default:
                    // Any index outside 0 to 25, including negatives, ends here.
                    throw new ArgumentOutOfRangeException("No mapping exists for outlook color.");
            }
        }

        public Group GetGroup(string categories)
        {
            // Checked before looking at categories, so even an empty categories string fails here
            // instead of returning null.
            if (DefaultGroup == null)/* should never happen */
            {
                throw new Exception("DefaultGroup is not set! This should never happen.");
            }

            // Null or empty input returns the default. Otherwise only the text before the first
            // semicolon is used, trimmed. For example, "Work; Personal" gives "Work", and " ;Work"
            // gives an empty name that usually matches nothing.
            if (String.IsNullOrEmpty(categories))
                return DefaultGroup;

            //use first category
            var firstCategory = categories.Split(';').First().Trim();

            //try find a matching group
            var group = this.FirstOrDefault(x => x.DisplayName == firstCategory);

            //if not found then return default
            if(group == null)
                group = DefaultGroup;

            // The match is an exact, case-sensitive comparison on DisplayName. If several groups
            // share that name, the one earliest in list order wins. With no match, the default is
            // returned, so the result is never null once a non-null default is set.
            return group;
        }
    }
}
