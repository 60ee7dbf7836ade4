/*
 * Plain record of one frame's start address, range, and read and write function codes and
 * boundaries.
 */
namespace Domain.Core.SystemArchitecture
{
    public class FrameValue
    {
        public string StartAddress { get; set; }

        public int Range { get; set;  }

        public string ReadFunctionCode { get; set; }

        public int ReadBoundary  { get; set; }

        public string WriteFunctionCode { get; set; }

        public int WriteBoundary { get; set; }
    }
}
