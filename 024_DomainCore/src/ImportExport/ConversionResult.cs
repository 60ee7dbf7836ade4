/*
 * Outcome of converting one imported row. The public constructor marks a successful result that
 * carries a model and an optional object type. The factory methods mark an ignored, failed or
 * critical row with a message key and parameters. Only results still marked Good can be imported.
 */
using Domain.Core.Common;

namespace Domain.Core.ImportExport
{
	public class ConversionResult
	{
		private ConversionResult(RawData rawData)
		{
			RawData = rawData;
		}

		public ConversionResult(RawData rawData, object model, ObjectType? type = null)
			: this(rawData)
		{
			Model = model;
			Type = type;
			Status = RowItemStatus.Good;
		}

		public RowItemStatus Status { get; protected set; }
		public RawData RawData { get; }
		public string Message { get; protected set; }

		public object[] MessageParams { get; private set; }

		public double Progress { get; set; }
		public ObjectType? Type { get;
        }
		public object Model { get; }
		public bool IsExisting { get; set; }

		/// <summary>
		/// Results from the factory methods have no Model or Type; besides the message, RawData is
		/// the only data they carry.
		/// </summary>
		public static ConversionResult CreateIgnore(RawData data, string message = null, params object[] messageParams)
		{
			return new ConversionResult(data)
			{
				Status = RowItemStatus.Ignore,
				Message = message,
				MessageParams = messageParams
			};
		}

		public static ConversionResult CreateError(RawData data, string message, params object[] messageParams)
		{
			return new ConversionResult(data)
			{
				Status = RowItemStatus.Error,
				Message = message,
				MessageParams = messageParams
			};
		}

		public static ConversionResult CreateCritical(RawData data, string message, params object[] messageParams)
		{
			return new ConversionResult(data)
			{
				Status = RowItemStatus.Critical,
				Message = message,
				MessageParams = messageParams
			};
		}

        public bool CanImport()
        {
            return Status == RowItemStatus.Good;
        }
    }
}
