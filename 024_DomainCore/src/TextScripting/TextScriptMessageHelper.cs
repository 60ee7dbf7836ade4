/*
 * Converts text-script validation results between a flat metadata dictionary and
 * TextScriptValidationItemInfo objects. GetMetaData writes an item out under fixed keys.
 * GetTextScriptValidationItemInfo reads a dictionary back and puts a default in place of any entry
 * that is missing or will not convert. GetErrorInfo feeds a ValidationModel's metadata into that
 * reader, and GetMaxScriptCountErrorItem builds the section-limit item that GetObjectFullName
 * treats specially.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;

namespace Domain.Core.TextScripting;

public static class TextScriptMessageHelper
{
    private const string Parameters = "Parameters";

    private const string MaxSectionsPerScreenErrorKey = "EDITOR_MAX_SECTION";

    public static IDictionary<string, object> GetMetaData(this TextScriptValidationItemInfo model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // ErrorKey, Severity and SectionId are not written here, so on the way back they come only
        // from the reader's arguments or defaults. Extra info is stored under the Parameters key,
        // which the reader accepts as a fallback.
        return new Dictionary<string, object>
        {
            { Parameters, model.ErrorMessageExtraInfo },
            { "StartColumn", model.StartColumn },
            { "EndColumn", model.EndColumn },
            { "StartLineNumber", model.StartLineNumber },
            { "EndLineNumber", model.EndLineNumber },
            { "IsDataError", model.IsDataError }
        };
    }

    public static string GetObjectFullName(this TextScriptValidationItemInfo model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return model.ErrorKey == MaxSectionsPerScreenErrorKey ?
            string.Empty :
            $"Section:{model.SectionId};Line:{model.StartLineNumber};Index:{model.StartColumn}";
    }

    public static TextScriptValidationItemInfo GetErrorInfo(ValidationModel validationModel)
    {
        if (validationModel == null)
        {
            throw new ArgumentNullException(nameof(validationModel));
        }

        // A missing script index becomes section -1. The model's error key is passed through, so
        // the metadata's own ErrorKey entry is consulted only when that key is null.
        return GetTextScriptValidationItemInfo(validationModel.Metadata, validationModel.ScriptIndex ?? -1,
            validationModel.ErrorMessageKey, (int)validationModel.ErrorLevel);
    }

    public static TextScriptValidationItemInfo GetTextScriptValidationItemInfo(IDictionary<string, object> metaData,
        int sectionNumber, string errorKey = null, int errorLevel = -1)
    {
        if (metaData == null)
        {
            throw new ArgumentNullException(nameof(metaData));
        }

        // A null key means the key is read from the metadata, and it ends up as an empty string
        // when absent; an explicit empty string is kept as it is.
        if (errorKey == null)
        {
            errorKey = String.Empty;
            if (metaData.TryGetValue(nameof(TextScriptValidationItemInfo.ErrorKey), out var errorKeyOut))
            {
                errorKey = PrimitiveValueConverter.ConvertToString(errorKeyOut); 
            }
        }
        
        // -1 marks "not supplied". In that case the Severity entry is used if it converts to int;
        // otherwise the level becomes 0.
        if (errorLevel == -1)
        {
            if (metaData.TryGetValue(nameof(TextScriptValidationItemInfo.Severity), out var errorLevelOut) && PrimitiveValueConverter.TryConvert<int>(errorLevelOut, out var parsedErrorLevel))
            {
                errorLevel = parsedErrorLevel;
            }
            else
            {
                errorLevel = default(int);
            }
        }

        // Each position field falls back to 0 when its key is missing or its value will not
        // convert to int.
        if (!metaData.TryGetValue(nameof(TextScriptValidationItemInfo.StartLineNumber), out var startLineNumberOut) || !PrimitiveValueConverter.TryConvert<int>(startLineNumberOut, out var startLineNumber))
        {
            startLineNumber = default(int);
        }

        if (!metaData.TryGetValue(nameof(TextScriptValidationItemInfo.EndLineNumber), out var endLineNumberOut) || !PrimitiveValueConverter.TryConvert<int>(endLineNumberOut, out var endLineNumber))
        {
            endLineNumber = default(int);
        }

        if (!metaData.TryGetValue(nameof(TextScriptValidationItemInfo.StartColumn), out var startColumnOut) || !PrimitiveValueConverter.TryConvert<int>(startColumnOut, out var startColumn))
        {
            startColumn = default(int);
        }

        if (!metaData.TryGetValue(nameof(TextScriptValidationItemInfo.EndColumn), out var endColumnOut) || !PrimitiveValueConverter.TryConvert<int>(endColumnOut, out var endColumn))
        {
            endColumn = default(int);
        }

        if (!metaData.TryGetValue(nameof(TextScriptValidationItemInfo.IsDataError), out var isDataErrorOut) || !PrimitiveValueConverter.TryConvert<bool>(isDataErrorOut, out var isDataError))
        {
            isDataError = default(bool);
        }

        // Extra info is taken first from the ErrorMessageExtraInfo key, then from Parameters, and
        // must be an IList<object>. A List<string>, for instance, fails that test, and an empty
        // list is used instead.
        if (!metaData.TryGetValue(nameof(TextScriptValidationItemInfo.ErrorMessageExtraInfo), out var errorMessageExtraInfoOut) || !(errorMessageExtraInfoOut is IList<object> errorMessageExtraInfo))
        {
            if (!metaData.TryGetValue(Parameters, out var parameters) || !(parameters is IList<object> tempparams))
            {
                tempparams = new List<object>(0);
            }

            errorMessageExtraInfo = tempparams;
        }

        return new TextScriptValidationItemInfo
        {
            SectionId = sectionNumber,
            ErrorKey = errorKey,
            Severity = errorLevel,
            StartLineNumber = startLineNumber,
            EndLineNumber = endLineNumber,
            StartColumn = startColumn,
            EndColumn = endColumn,
            IsDataError = isDataError,
            ErrorMessageExtraInfo = errorMessageExtraInfo
        };
    }

    /// <summary>
    /// Builds the section-limit item: section -1, both ends at 1:1, Error severity, a data error,
    /// and actionPerScreen as its only message parameter.
    /// </summary>
    public static TextScriptValidationItemInfo GetMaxScriptCountErrorItem(int actionPerScreen)
    {
        return new TextScriptValidationItemInfo
        {
            SectionId = -1,
            ErrorKey = MaxSectionsPerScreenErrorKey,
            Severity = (int)ErrorLevel.Error,
            StartLineNumber = 1,
            EndLineNumber = 1,
            StartColumn = 1,
            EndColumn = 1,
            IsDataError = true,
            ErrorMessageExtraInfo = new List<object> { actionPerScreen }
        };
    }
}
