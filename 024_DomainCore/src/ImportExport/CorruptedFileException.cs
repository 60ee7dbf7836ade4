/*
 * Serializable exception for an import file that is corrupted, with only empty and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.ImportExport
{
	[Serializable]
	public class CorruptedFileException : Exception
	{
		public CorruptedFileException()
		{
		}

		protected CorruptedFileException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{

		}
	}
}
