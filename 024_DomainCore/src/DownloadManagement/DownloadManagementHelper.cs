/*
 * Normalises typed IP address text and parses it into an IPAddress.
 */
using System;
using System.Net;
using Domain.Core.Common;

namespace Domain.Core.DownloadManagement
{
	public static class DownloadManagementHelper
	{
		public static IPAddress PrepareAndGetValidIP(string ipAddress)
		{
			if (string.IsNullOrEmpty(ipAddress)) return null;
			var preparedIP = PrepareIP(ipAddress);
			// Parse is not guarded: text without a dot prepares to an empty string, and
			// IPAddress.Parse throws FormatException on it.
			var ip = IPAddress.Parse(preparedIP);
			return ip;
		}

		public static string PrepareIP(string ipAddress)
		{
			string validAddress = string.Empty;
			if (string.IsNullOrEmpty(ipAddress)) return validAddress;
			if (!ipAddress.Contains(".")) return validAddress;
			var splitedValues = ipAddress.Split('.');
			if (splitedValues.Length == 0) return validAddress;
			// Each trimmed part that TryConvert accepts as an int is re-rendered from that number
			// and followed by a dot, and rejected parts are dropped. For example, " 192. 168
			// .1.10" becomes "192.168.1.10." before the trailing dots are trimmed.
			foreach (var value in splitedValues)
			{
				if (PrimitiveValueConverter.TryConvert(value.Trim(), out int result))
				{
					validAddress = validAddress + result.ToString() + '.';
				}
			}

			validAddress = validAddress.TrimEnd('.');
			return validAddress;
		}
	}
}
