/*
 * Builds schedule trigger descriptions for five recurrence kinds, chosen by the schedule type
 * string given at construction. GetScriptInfoAsync reads the block's timing properties and returns
 * an anonymous object with the interval, those values and a Second of 0. GetActionInfoAsync points
 * at the script under ["Scripts", name] with the event "TimeArrived", whatever the schedule type.
 * A missing property raises a code-generation exception that names it.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Scripting;
using System;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    internal class ScheduleTriggerGenerator : IScriptGenerator
    {
        /// <summary>
        /// Matched exactly and case-sensitively against the five names in GetScriptInfoAsync.
        /// </summary>
        private readonly string _scheduleType;

        /// <summary>
        /// The value is not validated here; an unrecognised one only shows when script info is
        /// requested.
        /// </summary>
        internal ScheduleTriggerGenerator(string scheduleType) => _scheduleType = scheduleType;

        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Each builder reads only the properties its interval needs. Hourly needs only Minute,
            // and daily adds Hour. Weekly adds Day and monthly adds Date to those two, while
            // yearly needs Month, Date, Hour and Minute.
            return _scheduleType switch
            {
                "ScheduleYearly" => GenerateYearlyTriggerAsync(scriptBlock, scriptName, screenOutput),
                "ScheduleMonthly" => GenerateMonthlyTriggerAsync(scriptBlock, scriptName, screenOutput),
                "ScheduleWeekly" => GenerateWeeklyTriggerAsync(scriptBlock, scriptName, screenOutput),
                "ScheduleDaily" => GenerateDailyTriggerAsync(scriptBlock, scriptName, screenOutput),
                "ScheduleHourly" => GenerateHourlyTriggerAsync(scriptBlock, scriptName, screenOutput),
                _ => null
            };
        }

        private static Task<object> GenerateHourlyTriggerAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Minute", out int minute))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Minute", screenOutput);
            }

            // Second is fixed at 0 for every interval; only the minute within each hour comes from
            // the block.
            object scheduleInfo = new { Name = scriptName, Type = "ScheduleTrigger", Interval = "Hourly", Minute = minute, Second = 0 };
            return Task.FromResult(scheduleInfo);
        }

        private static Task<object> GenerateDailyTriggerAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Properties are checked in order, so the first missing one is the one reported.
            if (!scriptBlock.TryGetValue("Hour", out int hour))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Hour", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Minute", out int minute))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Minute", screenOutput);
            }

            object scheduleInfo = new { Name = scriptName, Type = "ScheduleTrigger", Interval = "Daily", Hour = hour, Minute = minute, Second = 0 };
            return Task.FromResult(scheduleInfo);
        }

        private static Task<object> GenerateWeeklyTriggerAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Day", out string value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Day", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Hour", out int hour))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Hour", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Minute", out int minute))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Minute", screenOutput);
            }

            // Days stay as strings split on commas, so "a,b" gives [a, b] and a null or empty
            // value gives an empty array. Unlike the number lists, this split keeps empty entries
            // between commas.
            var days = string.IsNullOrEmpty(value) ? Array.Empty<string>() : value.Split(',');

            object scheduleInfo = new { Name = scriptName, Type = "ScheduleTrigger", Interval = "Weekly", Days = days, Hour = hour, Minute = minute, Second = 0 };
            return Task.FromResult(scheduleInfo);
        }

        private static Task<object> GenerateMonthlyTriggerAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Date", out string value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Date", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Hour", out int hour))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Hour", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Minute", out int minute))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Minute", screenOutput);
            }

            // Dates are parsed lazily by the iterator below, so a bad entry only surfaces when the
            // result is enumerated.
            var dates = GetIntValuesFromString(value);

            object scheduleInfo = new { Name = scriptName, Type = "ScheduleTrigger", Interval = "Monthly", Dates = dates, Hour = hour, Minute = minute, Second = 0 };
            return Task.FromResult(scheduleInfo);
        }

        private static Task<object> GenerateYearlyTriggerAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Month", out string monthValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Month", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Date", out string dateValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Date", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Hour", out int hour))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Hour", screenOutput);
            }

            if (!scriptBlock.TryGetValue("Minute", out int minute))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Minute", screenOutput);
            }

            // Months and dates are two separate lists. Neither is range-checked here, and they are
            // not checked against each other.
            var months = GetIntValuesFromString(monthValue);
            var dates = GetIntValuesFromString(dateValue);

            object scheduleInfo = new { Name = scriptName, Type = "ScheduleTrigger", Interval = "Yearly", Months = months, Dates = dates, Hour = hour, Minute = minute, Second = 0 };
            return Task.FromResult(scheduleInfo);
        }

        /// <summary>
        /// Splits on commas and drops empty entries, so "1,,15," yields 1 and 15. Because the
        /// method is an iterator, nothing runs until the sequence is enumerated. The
        /// NotSupportedException for a non-numeric entry is thrown at that point, after the earlier
        /// values have been yielded.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<int> GetIntValuesFromString(string value)
        {
            var monthArray = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var searchCycle in monthArray)
            {
                if (!searchCycle.TryParseToInt32(out int month))
                {
                    throw new NotSupportedException("Date property is not of the required format");
                }

                yield return month;
            }
        }

        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // The event is the same for all five intervals; the interval details live only in the
            // script info.
            object scheduleInfo = new { Path = new[] { "Scripts", scriptName }, Event = "TimeArrived" };

            return Task.FromResult(scheduleInfo);
        }
    }
}
