/*
 * Exception for a failed timesheet submit. It takes its message from the first error and exposes
 * the distinct error dates, joined one per line as day, month and year.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MobileTimesheet.Models.Responses;

namespace MobileTimesheet.Models.Exceptions
{
    public class SubmitTimesheetException : Exception
    {
        private const string DateFormat = "dd MMM yyyy";

        public IEnumerable<DateTime> ErrorDates { get; }
        public string FormattedErrorDates =>
            string.Join(Environment.NewLine, ErrorDates.Select(v => v.ToString(DateFormat, CultureInfo.InvariantCulture)));

        /// <summary>
        /// An empty errors sequence makes First throw InvalidOperationException before the base
        /// constructor runs.
        /// </summary>
        public SubmitTimesheetException(IEnumerable<ErrorSubmitTimesheetResponse> errors) : base(errors.First().Message)
        {
            ErrorDates = errors.Select(x => x.Date.Date).Distinct();
        }
    }
}
