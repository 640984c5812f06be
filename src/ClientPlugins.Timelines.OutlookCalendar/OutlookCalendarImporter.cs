/*
 * Reads appointments from Outlook over COM late binding and turns them into activities for a time
 * window, and lists the Outlook folders a user can pick as calendars. GetEvents attaches to a
 * running Outlook or starts one, and collects categories into a shared groups object. It then
 * walks each requested calendar's filtered item collection, building one Activity per appointment
 * that overlaps the window and grouping it by category or by organizer. GetAllCalendarFolders
 * obtains Outlook and hands the top-level folder collection to recGetFolders, which recurses and
 * records calendar-type folders under slash-joined path names. COM objects are released with
 * Marshal.ReleaseComObject once the code is done reading them, and the application object is
 * released in a finally block.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Stateless: each public call obtains its own Outlook application object and releases it in a
    /// finally block, so calls share no COM state.
    /// </summary>
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns activities for appointments overlapping from–to, in calendar order and then in
        /// enumeration order. getNewGroup and getNewActivity supply blank objects that this method
        /// fills, useCategories chooses category grouping over organizer grouping, and
        /// dayStartShift is used only to test all-day items.
        /// </summary>
        public static Activity[] GetEvents(
            List<OutlookCalendar> outlookCalendars,
            bool useCategories, 
            Func<Group> getNewGroup, 
            Func<Activity> getNewActivity, 
            DateTime from, 
            DateTime to, 
            TimeSpan dayStartShift
        )
        {
            //get the running Outlook instance (both office signatures from .NET 1.x and 2.x work)
            object _outlook = null;

            // The outer try makes the finally release the application object whichever step fails.
            // A COMException while reading categories is swallowed, but any other failure
            // propagates to the caller.
            try
            {
                try
                {
                    // If attaching fails with a COMException, including one raised by the retry
                    // below, the outer catch falls back to creating a new Outlook instance.
                    try
                    {
                        _outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException simpleException)
                    {
                        //maybe it was the 2.x signature for GetActiveObject that failed, retry with 1.x signature
                        if (simpleException.Message.Contains("Retrieving the COM class factory"))
                        {
                            // Only a FileNotFoundException whose message has that text is logged
                            // and retried once with the same call. Any other one is rethrown, and
                            // the COMException handler does not catch it.
                            ApplicationLog.WriteError(simpleException);
                            _outlook = MarshalEx.GetActiveObject("Outlook.Application");
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                catch (COMException comNotStartupEx)
                {
                    //Outlook is not running
                    ApplicationLog.WriteError(comNotStartupEx);
                    // Reached only when attaching failed with a COMException. The created instance
                    // is released in the finally, the same as an attached one.
                    Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
                    _outlook = Activator.CreateInstance(outlookType);
                }

                // Session and the MAPI namespace are both kept. Session resolves stored calendar
                // ids through GetFolderFromID, while the namespace supplies the categories and the
                // default calendar.
                object _session = _outlook.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, _outlook, new object[] { });

                List<Activity> events = new List<Activity>();

                // One groups object is shared by all calendars: category groups are added once up
                // front, and each calendar then sets its own default group on it.
                OutlookGroups groups = new OutlookGroups();

                object _namespace = _outlook.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, _outlook, new object[] { "MAPI" });

                try
                {
                    //Go through the categories property
                    IEnumerable outlookCategories = (IEnumerable)_namespace.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, _namespace, new object[] { });
                    // Each category becomes a group whose name serves as display name, display key
                    // and SourceId. The integer Outlook color is converted by
                    // MapOutlookColorToColor.
                    foreach (var category in outlookCategories)
                    {
                        Group categoryGroup = getNewGroup();
                        categoryGroup.Color = OutlookGroups.MapOutlookColorToColor((Int32)category.GetType().InvokeMember("Color", System.Reflection.BindingFlags.GetProperty, null, category, new object[] { }));

                        var categoryName = category.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, category, new object[] { }).ToString();
                        categoryGroup.DisplayName = categoryName;
                        categoryGroup.SourceId = categoryName;
                        categoryGroup.DisplayKey = categoryGroup.DisplayName;
                        groups.Add(categoryGroup);
                        // Each category is released as soon as its color and name are read, and
                        // the collection is released after the loop.
                        Marshal.ReleaseComObject(category);
                    }
                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch (COMException)
                {
                    //no categories
                }

                //Restrict items to include using a Restrict string that can be found here
                //http://msdn.microsoft.com/en-us/library/bb146927(office.12).aspx
                string itemsFilter =
                    "([Start] <= '" + to.ToString("g") + "' And [End] >= '"
                    + from.ToString("g") + "')";

                // The filter built above is reused for every calendar. It keeps items that start
                // on or before to and end on or after from, with both bounds formatted by the "g"
                // pattern, which drops seconds.
                foreach (OutlookCalendar outlookCalendar in outlookCalendars)
                {
                    //Get the MAPIFolder object
                    object _calFolder;
                    // A null id selects the default calendar, and the calendar group then gets a
                    // null SourceId.
                    if (outlookCalendar.OutlookCalendarId != null)
                    {
                        _calFolder = _session.GetType().InvokeMember("GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, null, _session, new object[] { outlookCalendar.OutlookCalendarId });
                    }
                    else /* Default calendar id NOT SET */
                    {
                        _calFolder = _namespace.GetType().InvokeMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, null, _namespace, new object[] { 9/*OlDefaultFolders.olFolderCalendar*/ });
                    }


                    //Get the Appointments collection.
                    object _calItems = _calFolder.GetType().InvokeMember("Items", System.Reflection.BindingFlags.InvokeMethod, null, _calFolder, null);

                    //the calendar itself is the default group
                    Group calendarGroup = getNewGroup();
                    // The configured calendar's color and name, not the folder's, describe its
                    // default group.
                    calendarGroup.Color = outlookCalendar.Color;
                    calendarGroup.DisplayName = outlookCalendar.Name;
                    calendarGroup.DisplayKey = calendarGroup.DisplayName;
                    calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    // Each calendar replaces the default group on the shared groups object before
                    // its items are read.
                    groups.SetDefaultGroup(calendarGroup);

                    // Invokes a member named by a string resource on the item collection, passing
                    // a second string resource and false. This happens before recurrences are
                    // switched on and the filter is applied.
                    _calItems.GetType().InvokeMember(StringResources.GetString(20328), System.Reflection.BindingFlags.InvokeMethod, null, _calItems, new object[] { StringResources.GetString(20333), false });

                    // With IncludeRecurrences set, recurring appointments come back as their
                    // individual occurrences. The loop below therefore walks the restricted
                    // collection with GetNext until null instead of using a count.
                    _calItems.GetType().InvokeMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, null, _calItems, new object[] { true });

                    object _restrictedItems = _calItems.GetType().InvokeMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, null, _calItems, new object[] { itemsFilter });
                    // The first item is fetched through a member named by a string resource, and
                    // the loop then advances with GetNext.
                    object _startAppointment = _restrictedItems.GetType().InvokeMember(StringResources.GetString(20325), System.Reflection.BindingFlags.InvokeMethod, null, _restrictedItems, null);

                    // Organizer groups are created per calendar, so the same organizer in two
                    // calendars yields two separate groups.
                    Dictionary<string, Group> ownerGroups = new Dictionary<string, Group>();

                    // Iterate each appointment occurring within the given date range
                    while (_startAppointment != null)
                    {
                        // Defined here to make the code a little easier to read
                        DateTime begin = (DateTime)_startAppointment.GetType().InvokeMember("Start", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { });
                        DateTime end = (DateTime)_startAppointment.GetType().InvokeMember("End", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { });
                        bool isAllDay = (bool)_startAppointment.GetType().InvokeMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { });

                        // Timed items are rechecked against the exact DateTime bounds, because the
                        // filter compared strings at minute precision. Items whose begin is not
                        // before end, such as zero-length ones, are dropped. All-day items are
                        // kept when begin, passed through FromUnshiftedDateTime, is no later than
                        // from.AsStartDate(dayStartShift); to is not tested for them here.
                        if ((!isAllDay && begin <= to && end >= from && begin < end)
                            || (isAllDay && DateTimeHelper.FromUnshiftedDateTime(begin) <= from.AsStartDate(dayStartShift)))
                        {
                            // The appointment does not end before the first item to be captured and the 
                            // appointment does not begin after the last item to be captured. 
                            string owner = _startAppointment.GetType().InvokeMember("Organizer", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { }).ToString();

                            #region ActivityInfo
                            string subject = _startAppointment.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { }).ToString();
                            string nameSuffix = _startAppointment.GetType().InvokeMember(StringResources.GetString(20367), System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { }).ToString();
                            var entryId = _startAppointment.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { }).ToString();
                            string description = _startAppointment.GetType().InvokeMember("Body", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { }).ToString();

                            Activity activity = getNewActivity();
                            activity.SourceId = entryId;
                            // The suffix comes from a property named by a string resource and is
                            // added in parentheses. Subject Review with suffix Room 2 gives
                            // "Review (Room 2)", while an empty suffix leaves just the subject.
                            activity.DisplayName = subject + (!string.IsNullOrEmpty(nameSuffix) ? " (" + nameSuffix + ")" : "");

                            string categories = _startAppointment.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, _startAppointment, new object[] { }).ToString();

                            //activity group
                            if (useCategories)
                            {
                                //group by category
                                activity.Group = groups.GetGroup(categories);
                            }
                            else
                            {
                                //group by organizer
                                var key = owner;
                                // Lookups use the lowercased organizer, so "ABC" and "abc" share
                                // one group. Its display name, SourceId and color come from
                                // whichever spelling was seen first.
                                if(!ownerGroups.ContainsKey(key.ToLower()))
                                {
                                    var g = getNewGroup();
                                    g.DisplayName = key;
                                    g.DisplayKey = g.DisplayName;
                                    g.Color = RandomColorGenerator.GetRandomColor(key);
                                    g.SourceId = key;
                                    ownerGroups.Add(key.ToLower(), g);
                                }

                                activity.Group = ownerGroups[key.ToLower()];
                            }

                            //Create the tooltip description
                            var tooltip = string.IsNullOrEmpty(subject) ? "" : "Subject: " + subject;
                            // A newline separates subject and body only when both exist. Subject
                            // Standup with body Daily gives "Subject: Standup", a newline, then
                            // "Daily"; an empty subject leaves just the body.
                            tooltip += string.IsNullOrEmpty(description) ? "" : (string.IsNullOrEmpty(tooltip) ? "" : Environment.NewLine) + description;
                            activity.TooltipDescription = tooltip;

                            //Create the description
                            activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, tooltip);
                            // Both descriptions are built by the report helpers from the display
                            // name and the raw tooltip text, and this assignment replaces the raw
                            // tooltip set just above.
                            activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, tooltip);

                            #endregion

                            if (isAllDay)
                            {
                                // All-day items cover the whole requested window and are marked
                                // inactive instead of using their own times.
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed items are clipped to the window. With from 09:00, to 17:00
                                // and an appointment 08:00–10:00, the activity runs 09:00–10:00.
                                activity.StartTime = from > begin ? from : begin;
                                activity.EndTime = to < end ? to : end;
                            }

                            events.Add(activity);
                        }
                        // Each appointment is released whether or not it was kept, before GetNext
                        // fetches the next one; the loop ends when GetNext returns null.
                        Marshal.ReleaseComObject(_startAppointment);

                        _startAppointment = _restrictedItems.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, _restrictedItems, new object[] { });
                    }
                    // The restricted collection, the item collection and the folder are released
                    // before moving on to the next calendar.
                    Marshal.ReleaseComObject(_restrictedItems);
                    Marshal.ReleaseComObject(_calItems);
                    Marshal.ReleaseComObject(_calFolder);
                }

                Marshal.ReleaseComObject(_session);
                Marshal.ReleaseComObject(_namespace);

                return events.ToArray();
            }
            finally
            {
                // Null only when an exception was thrown before any application object was
                // assigned, in which case that exception is already propagating.
                if (_outlook != null)
                    Marshal.ReleaseComObject(_outlook);
            }
        }


        /// <summary>
        /// Obtains Outlook through Activator.CreateInstance rather than GetActiveObject. The
        /// returned list holds calendar-type folders in the order recGetFolders visits them, with
        /// parents before their children.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object _outlook = null;

            List<OutlookCalendarFolder> results = new List<OutlookCalendarFolder>();

            try
            {
                Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
                _outlook = Activator.CreateInstance(outlookType);

                object _nameSpace = _outlook.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, _outlook, new object[] { });
                object _folders = _nameSpace.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, _nameSpace, new object[] { });

                // Starts the walk at level 0 with an empty parent name, so top-level names carry
                // no leading slash.
                recGetFolders(results, "", _folders, 0);

                Marshal.ReleaseComObject(_nameSpace);
                Marshal.ReleaseComObject(_folders);
            }
            finally
            {
                if (_outlook != null)
                    Marshal.ReleaseComObject(_outlook);
            }


            return results;
        }



        /// <summary>
        /// Depth-first walk of one folder collection. A folder whose DefaultItemType is 1 is added
        /// with its EntryID as Id, and the walk descends into its children when it is of that type
        /// or when level is 0 or 1. For example, a top folder Mailbox (level 0) and its child
        /// Calendar (level 1) are both searched, the child being named Mailbox/Calendar, while the
        /// children of a level-2 folder of another type are skipped.
        /// </summary>
        private static void recGetFolders(List<OutlookCalendarFolder> folders, string parentName, object parentFolders, int level)
        {
            object _subFolder;
            _subFolder = parentFolders.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, parentFolders, null);

            while (_subFolder != null)
            {
                try
                {
                    var itemType = _subFolder.GetType().InvokeMember("DefaultItemType", System.Reflection.BindingFlags.GetProperty, null, _subFolder, new object[] { });
                    var _name = _subFolder.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, _subFolder, new object[] { });
                    if ((int)itemType == 1)
                    {
                        var entryId = _subFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _subFolder, new object[] { });
                        folders.Add(new OutlookCalendarFolder()
                        {
                            Name = string.IsNullOrEmpty(parentName) ? _name.ToString() : parentName + "/" + (_name != null ? _name.ToString() : null),
                            Id = entryId.ToString()
                        });
                    }
                    // The child collection is read through a property named by a string resource,
                    // and it is released after the optional recursion.
                    var _subFolders = _subFolder.GetType().InvokeMember(StringResources.GetString(18822), System.Reflection.BindingFlags.GetProperty, null, _subFolder, new object[] { });
                    if ((int)itemType == 1 || level <= 1)
                    {
                        recGetFolders(folders, string.IsNullOrEmpty(parentName) ? _name.ToString() : parentName + "/" + (_name != null ? _name.ToString() : null), _subFolders, level + 1);
                    }
                    Marshal.ReleaseComObject(_subFolders);
                }
                catch (Exception ex)
                {
                    // A failure on one folder is logged and skipped, so the walk continues with
                    // its siblings, and the folder itself is still released after the catch.
                    ApplicationLog.WriteError(ex);
                }
                Marshal.ReleaseComObject(_subFolder);
                // Advances through the parent collection until GetNext returns null.
                _subFolder = parentFolders.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, parentFolders, null);
            }
        }

    }
}
