/*
 * Converts an equipment's frame list property to and from plain FrameValue records. It also
 * rewrites frame start addresses and read function codes when switching between IEC-style
 * addresses ("%M", "%MW") and numeric-prefix addresses ("0", "4"). Every address routine treats
 * the last five characters of a start address as a decimal offset, reads it with GetAddressPart
 * and writes it back with PadAddress, keeping whatever prefix comes before it.
 * UpdateFramesBasedOnMode reads the equipment's address base once and then walks the list with
 * UpdateFrame, which may delete a frame. GetShiftedStartAddress moves an offset by one between
 * zero- and one-based numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Domain.Core.PropertySystem;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
    public static class FramesHelper
    {
        /// <summary>
        /// Each element is cast to IStructProperty, so an element of any other type makes the
        /// enumerable Cast throw. Missing fields fall back to an empty string or zero.
        /// </summary>
        public static IList<FrameValue> ConvertToFrames(this IListProperty framesProperty)
        {
            if (framesProperty == null)
            {
                throw new ArgumentNullException("framesProperty");
            }

            var convertedFrames = framesProperty.Cast<IStructProperty>().Select(CreateFunctionCodeFrame).ToList();
            return convertedFrames;
        }

        private static FrameValue CreateFunctionCodeFrame(IStructProperty frameProperty)
        {
            var functionCodeFrame = new FrameValue
            {
                StartAddress = frameProperty.GetValueOrDefault("StartAddress", string.Empty),
                Range = frameProperty.GetValueOrDefault("Range", 0),
                ReadFunctionCode = frameProperty.GetValueOrDefault("ReadFunctionCode", ""),
                ReadBoundary = frameProperty.GetValueOrDefault("ReadBoundary", 0),
                WriteFunctionCode = frameProperty.GetValueOrDefault("WriteFunctionCode", ""),
                WriteBoundary = frameProperty.GetValueOrDefault("WriteBoundary", 0),

            };

            return functionCodeFrame;
        }

        /// <summary>
        /// Replaces the entries of the equipment's CommOpt.Frames list with the given frames, field
        /// by field.
        /// </summary>
        public static void SetFrames(Equipment equipment, IList<FrameValue> frames)
        {
            if (equipment == null)
            {
                throw new ArgumentNullException(nameof(equipment));
            }

            // Equipment without a frame list property is left unchanged, and no error is raised.
            if (!(equipment.GetProperty("CommOpt.Frames") is IListProperty framesProperty))
            {
                return;
            }

            // remove existing items.
            if (framesProperty.Count > 0)
            {
                // Existing entries are cleared first, so a null frames argument leaves an empty
                // list rather than the old one.
                framesProperty.RemoveRange(0, framesProperty.Count);
            }

            if (frames == null)
            {
                return;
            }

            // The loop below indexes entries 0 to Count-1 right after this call, so it relies on
            // Add creating that many struct entries.
            framesProperty.Add(frames.Count);

            for (var i = 0; i < frames.Count; i++)
            {
                var frameValue = frames[i];
                var item = (IStructProperty)framesProperty[i];
                item.SetValue("StartAddress", frameValue.StartAddress);
                item.SetValue("Range", frameValue.Range);
                item.SetValue("ReadFunctionCode", frameValue.ReadFunctionCode);
                item.SetValue("ReadBoundary", frameValue.ReadBoundary);
                item.SetValue("WriteFunctionCode", frameValue.WriteFunctionCode);
                item.SetValue("WriteBoundary", frameValue.WriteBoundary);
            }
        }

        /// <summary>
        /// Takes the last five characters as the offset, so "400010" gives 10 and "%MW00123" gives
        /// 123. Null, empty and shorter-than-six strings give -1, as does a tail that TryConvert
        /// rejects, so at least one prefix character is required.
        /// </summary>
        public static int GetAddressPart(string startAddress)
        {
            if (string.IsNullOrEmpty(startAddress))
            {
                return -1;
            }

            if (startAddress.Length < 6)
            {
                return -1;
            }

            string addressOffsetString = startAddress.Substring(startAddress.Length - 5);
            if (!PrimitiveValueConverter.TryConvert(addressOffsetString, out int addressOffset))
                return -1;
            return addressOffset;
        }

        /// <summary>
        /// Pads to at least five digits with the invariant culture, so 9 gives "00009", while a
        /// larger value such as 123456 keeps all its digits.
        /// </summary>
        public static string PadAddress(int offset)
        {
            return offset.ToString("#00000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The index advances only when UpdateFrame keeps the frame. After a removal the next frame
        /// has moved into the same index, so it is checked next without being skipped.
        /// </summary>
        public static void UpdateFramesBasedOnMode(Equipment equipment, IListProperty framesProperty, bool iecMode)
        {
            var addressingMode = GetAddressingMode(equipment);
            var index = 0;

            while (index < framesProperty.Count)
            {
                if (UpdateFrame(framesProperty, iecMode, addressingMode, index))
                {
                    index++;
                }
            }
        }

        private static Enums.AddressingMode GetAddressingMode(Equipment equipment)
        {
            // Equipment without an Addressing.AddressBase value is treated as one-based.
            var addressingMode = Enums.AddressingMode.OneBased;
            // In either mode, AddressBase is clamped to 0 or 1, so for example 5 becomes OneBased
            // and -2 becomes ZeroBased.
            if (equipment.TryGetValue("Addressing.AddressBase", out int addressBase))
            {
                addressingMode = (Enums.AddressingMode)Math.Max(Math.Min(1, addressBase), 0);
            }

            return addressingMode;
        }

        /// <summary>
        /// Returns false only when it has removed the frame at index. Every other path returns
        /// true, including the paths that leave a frame untouched.
        /// </summary>
        private static bool UpdateFrame(IListProperty framesProperty, bool iecMode, Enums.AddressingMode addressingMode, int index)
        {
            var frame = (IStructProperty)framesProperty[index];

            // Frames without a read function code or a start address, or with an address
            // GetAddressPart cannot read, are left as they are.
            var functionCode = frame.GetValueOrDefault("ReadFunctionCode", string.Empty);
            if (string.IsNullOrEmpty(functionCode))
            {
                return true;
            }

            var startAddress = frame.GetValueOrDefault("StartAddress", string.Empty);
            if (string.IsNullOrEmpty(startAddress))
            {
                return true;
            }

            var offset = GetAddressPart(startAddress);
            if (offset < 0)
            {
                // Ignore this address. Cannot handle it.
                return true;
            }

            var newFunctionCode = functionCode;
            var newStartAddress = startAddress;
            if (iecMode)
            {
                // In IEC mode "400010" becomes "%MW00010" with code "03", and "000010" becomes
                // "%M00010" with code "01".
                if (startAddress.StartsWith("0", StringComparison.OrdinalIgnoreCase))
                {
                    newStartAddress = "%M" + PadAddress(offset);
                    newFunctionCode = "01";
                }
                else if (startAddress.StartsWith("4", StringComparison.OrdinalIgnoreCase))
                {
                    newStartAddress = "%MW" + PadAddress(offset);
                    newFunctionCode = "03";
                }
                else if (framesProperty.Count == 1)
                {
                    // Any other prefix is converted to a bit address only when it is the sole
                    // frame. That frame also gets the default boundaries and write code.
                    newStartAddress = "%M" + PadAddress(offset);
                    newFunctionCode = "01";
                    UpdateIecFrameWithDefault(frame);
                }
                else
                {
                    // This case we are dropping the frame, we have no way
                    // of properly upgrading such a frame to IEC mode.
                    framesProperty.RemoveRange(index, 1);
                    // False tells UpdateFramesBasedOnMode not to advance the index.
                    return false;
                }

                if (addressingMode == Enums.AddressingMode.ZeroBased)
                {
                    // Zero-based equipment gets an IEC offset one lower, so "400010" ends as
                    // "%MW00009".
                    newStartAddress = GetShiftedStartAddress(newStartAddress, Enums.AddressingMode.ZeroBased);
                }
            }
            else
            {
                // "%MW" is tested before "%M" because every "%MW" address also starts with "%M".
                if (startAddress.StartsWith("%MW", StringComparison.OrdinalIgnoreCase))
                {
                    newStartAddress = "4" + PadAddress(offset);
                    newFunctionCode = "03";
                }
                else if (startAddress.StartsWith("%M", StringComparison.OrdinalIgnoreCase))
                {
                    newStartAddress = "0" + PadAddress(offset);
                    newFunctionCode = "01";
                }

                if (addressingMode == Enums.AddressingMode.ZeroBased)
                {
                    // Reverses the zero-based IEC shift, so "%MW00009" returns to "400010" and the
                    // round trip restores the original. Addresses with any other prefix that reach
                    // this point are also raised by one.
                    newStartAddress = GetShiftedStartAddress(newStartAddress, Enums.AddressingMode.OneBased);
                }
            }

            // Values are written only when they changed, so untouched frames get no SetValue call.
            if (startAddress != newStartAddress)
            {
                frame.SetValue("StartAddress", newStartAddress);
            }

            if (newFunctionCode != functionCode)
            {
                frame.SetValue("ReadFunctionCode", newFunctionCode);
            }

            return true;
        }

        private static void UpdateIecFrameWithDefault(IStructProperty frame)
        {
            frame.SetValue("ReadFunctionCode", "01");
            frame.SetValue("ReadBoundary", 800);
            frame.SetValue("WriteFunctionCode", 1);
            frame.SetValue("WriteBoundary", 800);
        }

        /// <summary>
        /// Writes the shifted address back to every frame, even when it is unchanged. A frame
        /// without a start address gets an empty string written.
        /// </summary>
        public static void ShiftStartAddress(Enums.AddressingMode addressMode, IListProperty framesProperty)
        {
            foreach (var item in framesProperty.Cast<IStructProperty>())
            {
                var startAddress = GetShiftedStartAddress(
                    item.GetValueOrDefault("StartAddress", string.Empty), addressMode);

                item.SetValue("StartAddress", startAddress);
            }
        }

        private static string GetShiftedStartAddress(string startAddress, Enums.AddressingMode addressingMode)
        {
            if (startAddress == null)
            {
                throw new ArgumentNullException("startAddress");
            }

            var offset = GetAddressPart(startAddress);
            if (offset < 0)
            {
                return startAddress;
            }

            // Moves the offset one step down for ZeroBased or up for OneBased, never below 0 or 1
            // respectively. So "400010" becomes "400009" or "400011", and "400000" stays "400000"
            // when shifted down.
            offset = Math.Max((int)addressingMode, offset + (addressingMode == Enums.AddressingMode.ZeroBased ? -1 : 1));
            // Everything before the last five characters is kept as the prefix.
            return startAddress.Substring(0, startAddress.Length - 5) + PadAddress(offset);
        }
    }
}
