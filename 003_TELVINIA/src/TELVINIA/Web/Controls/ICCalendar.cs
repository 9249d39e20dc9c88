/*
 * A TextBox-derived server control that, during pre-render, turns localized day and month names
 * and two caption strings into a JavaScript object literal. It then registers a startup script
 * that builds a client-side JCalendar and attaches it to the rendered text box. The constructor
 * fills the name arrays from the current UI culture. The setters can replace each array with a
 * same-sized one, or reset it to culture defaults when given null. The static RegisterScripts adds
 * a stylesheet link and three script includes once per page, and only when common.js exists on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TELVINIA.Web.Controls
{
    /// <summary>
    /// Defines class of Calendar control.
    /// </summary>
    /// <remarks>
    /// Day names and Month names may be set using SetDayNames methods.
    /// </remarks>
    public class ICCalendar : TextBox
    {
        /// <summary>
        /// Passed unchanged as the third argument of attachToControl in the startup script; its
        /// values are not interpreted in this class.
        /// </summary>
        int _type;

        /// <summary>The names of the days of the week.</summary>
        private string[] _dayNames = new string[7];

        /// <summary>The abbreviations of the names of the days of the week.</summary>
        private string[] _shortDayNames = new string[7];

        /// <summary>The names of the months.</summary>
        private string[] _monthNames = new string[12];

        /// <summary>
        /// Sent to the client as the Empty caption unless SetDateEmptyMessage replaces it.
        /// </summary>
        private string _dateEmptyMsg = "Empty";
        private string _todayMsg = "Today";

        #region Constructors

        /// <summary>
        /// The culture current at construction time decides the default names, because all three
        /// arrays are filled here and not again at render.
        /// </summary>
        public ICCalendar(int calendarType)
        {
            _type = calendarType;

            fillShortSystemDayNames();
            fillSystemDayNames();
            fillSystemMonthNames();
        }

        #endregion

        #region Private methods

        private void fillSystemDayNames()
        {
            DateTimeFormatInfo dateTimeFormat = CultureInfo.CurrentUICulture.DateTimeFormat;
            // Ordered Monday through Sunday, unlike DayOfWeek, which starts at Sunday, so index 0
            // is Monday. Assigning a new seven-element array keeps the length check in SetDayNames
            // at seven.
            _dayNames = new string[] {
                dateTimeFormat.GetDayName(DayOfWeek.Monday),
                dateTimeFormat.GetDayName(DayOfWeek.Tuesday),
                dateTimeFormat.GetDayName(DayOfWeek.Wednesday),
                dateTimeFormat.GetDayName(DayOfWeek.Thursday),
                dateTimeFormat.GetDayName(DayOfWeek.Friday),
                dateTimeFormat.GetDayName(DayOfWeek.Saturday),
                dateTimeFormat.GetDayName(DayOfWeek.Sunday)
            };
        }

        private void fillShortSystemDayNames()
        {
            DateTimeFormatInfo dateTimeFormat = CultureInfo.CurrentUICulture.DateTimeFormat;
            // These shortest names, not the full names, are what OnPreRender sends to the client
            // as DayNames.
            _shortDayNames = new string[] {
                dateTimeFormat.GetShortestDayName(DayOfWeek.Monday),
                dateTimeFormat.GetShortestDayName(DayOfWeek.Tuesday),
                dateTimeFormat.GetShortestDayName(DayOfWeek.Wednesday),
                dateTimeFormat.GetShortestDayName(DayOfWeek.Thursday),
                dateTimeFormat.GetShortestDayName(DayOfWeek.Friday),
                dateTimeFormat.GetShortestDayName(DayOfWeek.Saturday),
                dateTimeFormat.GetShortestDayName(DayOfWeek.Sunday)
            };
        }

        private void fillSystemMonthNames()
        {
            DateTimeFormatInfo dateTimeFormat = CultureInfo.CurrentUICulture.DateTimeFormat;
            // GetMonthName is 1-based, so month i lands in slot i-1; for example, i = 1 fills
            // index 0. Unlike the day fills, this writes into the existing twelve-element array.
            for (int i = 1; i <= 12; ++i)
            {
                _monthNames[i-1] = dateTimeFormat.GetMonthName(i);
            }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Sets names of the days of the week
        /// </summary>
        /// <param name="dayNames">array of day names</param>
        public void SetDayNames(string[] dayNames)
        {
            // Null restores the culture names. Any other array must have exactly seven entries or
            // an ArgumentException is thrown. Elements are copied in, so later changes to the
            // caller's array do not reach the control.
            if (dayNames == null)
                fillSystemDayNames();
            else
            {
                if (dayNames.Length != _dayNames.Length)
                    throw new ArgumentException("Invalid array size.");

                dayNames.CopyTo(_dayNames, 0);
            }
        }

        /// <summary>
        /// Sets abbreviations of the days of the week
        /// </summary>
        /// <param name="shortDayNames">array of abbreviations</param>
        public void SetShortDayNames(string[] shortDayNames)
        {
            if (shortDayNames == null)
                fillShortSystemDayNames();
            else
            {
                // Same rules as SetDayNames: null restores culture names, and the length must be
                // seven.
                if (shortDayNames.Length != _shortDayNames.Length)
                    throw new ArgumentException("Invalid array size.");

                shortDayNames.CopyTo(_shortDayNames, 0);
            }
        }

        /// <summary>
        /// Sets names of months
        /// </summary>
        /// <param name="monthNames">array of months names</param>
        public void SetMonthDayNames(string[] monthNames)
        {
            if (monthNames == null)
                fillSystemMonthNames();
            else
            {
                // Null restores culture names; any other array must hold exactly twelve entries,
                // January first.
                if (monthNames.Length != _monthNames.Length)
                    throw new ArgumentException("Invalid array size.");

                monthNames.CopyTo(_monthNames, 0);
            }
        }

        /// <summary>
        /// The value is stored as given and later placed between single quotes in the client
        /// script.
        /// </summary>
        public void SetDateEmptyMessage(string dateEmptyMessage)
        {
            _dateEmptyMsg = dateEmptyMessage;
        }

        public void SetTodayMessage(string todayMessage)
        {
            _todayMsg = todayMessage;
        }

        #endregion

        #region RenderContents

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string dayNames = string.Format("['{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}']",
                _dayNames[0], _dayNames[1], _dayNames[2], _dayNames[3], _dayNames[4], _dayNames[5], _dayNames[6]);

            // Produces a JavaScript array literal such as ['Mo', 'Tu', ...] with Monday first.
            string shortDayNames = string.Format("['{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}']",
                _shortDayNames[0], _shortDayNames[1], _shortDayNames[2], _shortDayNames[3], _shortDayNames[4], _shortDayNames[5], _shortDayNames[6]);

            string monthNames = string.Format("['{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}']",
                _monthNames[0], _monthNames[1], _monthNames[2], _monthNames[3], _monthNames[4], _monthNames[5], _monthNames[6],
                _monthNames[7], _monthNames[8], _monthNames[9], _monthNames[10], _monthNames[11]);

            // Doubled braces emit literal braces, giving for example {DayNames: [...], MonthNames:
            // [...], Today: 'Today', Empty: 'Empty'}.
            string paramList = string.Format("{{DayNames: {0}, MonthNames: {1}, Today: '{2}', Empty: '{3}'}}", shortDayNames, monthNames,
                _todayMsg, _dateEmptyMsg);

            // The id with '@' replaced by '_' forms the script variable name qiCal_<id>, while the
            // unmodified ClientID is still passed as the element id.
            string id = ClientID.Replace('@', '_');

            // Ensures the includes are registered on this page before the startup script that uses
            // JCalendar; repeated calls from several calendars are absorbed by the guard inside.
            RegisterScripts(Page);

            // setReadOnly is called only if the client object defines it, and the {4} slot places
            // this call before attachToControl.
            string readOnlyScript = ReadOnly ? string.Format(" if (qiCal_{0}.setReadOnly) qiCal_{0}.setReadOnly(true); ", id) : "";
            // The key contains the id, so each calendar instance registers its own script. The
            // final true wraps the code in script tags.
            Page.ClientScript.RegisterStartupScript(GetType(), "QIPortal_DTControl_" + id,
                string.Format("var qiCal_{0} = new JCalendar(null, null, '{1}'); {4} qiCal_{0}.attachToControl('{1}', {2}, {3});\n", id, ClientID, _type, paramList, readOnlyScript),
                true);
        }

        public static void RegisterScripts(Page page)
        {
            // The common include key serves as the once-per-page flag, because it is registered
            // only inside this block.
            if (!page.ClientScript.IsClientScriptIncludeRegistered("QIPortal_IC_Controls_common"))
            {
                // If common.js is absent, nothing at all is registered: no stylesheet and no
                // scripts.
                if (System.IO.File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath("~/Modules/QIIC/scripts/new/common.js")))
                {
                    // Prefers PortalICControls.css and otherwise links objects.css. Both branches
                    // add to page.Header, so the page needs a server-side head element.
                    if (System.IO.File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath("~/Modules/QIIC/styles/new/PortalICControls.css")))
                        page.Header.Controls.Add(new LiteralControl(String.Format(
                            "<link rel=\"stylesheet\" href=\"{0}\" type=\"text/css\" />",
                            page.ResolveUrl("~/Modules/QIIC/styles/new/PortalICControls.css"))));
                    else
                        page.Header.Controls.Add(new LiteralControl(String.Format(
                            "<link rel=\"stylesheet\" href=\"{0}\" type=\"text/css\" />",
                            page.ResolveUrl("~/Modules/QIIC/styles/new/objects.css"))));

                    // The includes are registered in the order consts, common, calendar.
                    page.ClientScript.RegisterClientScriptInclude("QIPortal_IC_Controls_consts",
                            page.ResolveUrl("~/Modules/QIIC/scripts/new/consts.js"));

                    page.ClientScript.RegisterClientScriptInclude("QIPortal_IC_Controls_common",
                        page.ResolveUrl("~/Modules/QIIC/scripts/new/common.js"));

                    page.ClientScript.RegisterClientScriptInclude("QIPortal_IC_Controls_calendar",
                        page.ResolveUrl("~/Modules/QIIC/scripts/new/calendar.js"));
                }
            }
        }

        #endregion
    }
}
