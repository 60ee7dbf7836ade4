/*
 * Produces a "PeriodicTrigger" entry whose Interval is the block's Interval multiplied by a factor
 * chosen from its Unit. Other blocks reference it through the "Scripts" section with the event
 * "Timeout".
 */
using System;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    public class PeriodicTriggerGenerator : IScriptGenerator
    {
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Interval is read before Unit, so a block that lacks both reports Interval.
            var getIntervalOption = scriptBlock.TryGetValue("Interval", out int interval);
            if (!getIntervalOption)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Interval", screenOutput);
            }

            var getUnitOption = scriptBlock.TryGetValue("Unit", out string unit);
            if (!getUnitOption)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Unit", screenOutput);
            }
            // The interval is scaled in place before it is emitted. For example, Interval 5 with
            // Unit "Minutes" gives 5 × 60000 = 300000. The product is an int, so more than 596
            // hours is outside the int range.
            interval *= GetIntervalFactorBasedOnUnit(unit);
            object triggerInfo = new
            {
                Scripts = scriptName,
                Type = "PeriodicTrigger",
                Interval = interval
            };
            return Task.FromResult(triggerInfo);
        }

        /// <summary>
        /// The block's properties are not read here. Every periodic trigger is referenced by its
        /// script name with the event "Timeout".
        /// </summary>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            object triggerInfo = new
            {
                Object = new[] { "Scripts", scriptName },
                Value = "Timeout"
            };
            return Task.FromResult(triggerInfo);
        }

        /// <summary>
        /// Maps the unit name to a multiplier by exact match. The first two factors come from
        /// ScriptBlockConstants. Any other unit throws InvalidOperationException, after Interval
        /// and Unit have already been read.
        /// </summary>
        private static int GetIntervalFactorBasedOnUnit(string unit)
        {
            switch (unit)
            {
                case "OneHundredMSecs":
                    return ScriptBlockConstants.PeriodicTrigger.OneHundredMillisecondFactor;
                case "Seconds":
                    return ScriptBlockConstants.PeriodicTrigger.SecondFactor;
                case "Minutes":
                    return 60000;
                case "Hours":
                    return 3600000;
                default:
                    throw new InvalidOperationException("Not a valid Periodic trigger unit");
            }
        }
    }
}
