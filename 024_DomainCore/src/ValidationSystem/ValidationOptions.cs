/*
 * Options for one validation run: a required progress reporter and an optional list of changes to
 * validate.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public class ValidationOptions
    {
        public ProgressReporter ProgressReporter { get; }

        public IList<ChangeInfoCollection> ChangesToValidate { get; }

        public ValidationOptions()
            :this(new ProgressReporter(_=> {}))
        {
        }

        public ValidationOptions(IList<ChangeInfoCollection> changesToValidate)
            : this()
        {
            // ChangesToValidate stays null unless this constructor is used.
            ChangesToValidate = changesToValidate;
        }

        public ValidationOptions(ProgressReporter progressReporter)
        {
            ProgressReporter = progressReporter ?? throw new ArgumentNullException(nameof(progressReporter));
        }
    }
}
