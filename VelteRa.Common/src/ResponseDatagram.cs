/*
 * Carries one reply: its time, an error code with its text, and the payload as a string, each set
 * through SetAndNotify.
 */
using System;

using EldaTo.Toolbox;


namespace VelteRa.Common
{
	public class ResponseDatagram : DataModel
	{
		public DateTime TimeStamp { get => _TimeStamp; set=> SetAndNotify(ref value, ref _TimeStamp, nameof(TimeStamp)); }
        private DateTime _TimeStamp;

		public ErrorCodes ErrorCode { get => _ErrorCode; set=> SetAndNotify(ref value, ref _ErrorCode, nameof(ErrorCode)); }
		private ErrorCodes _ErrorCode;

		public string ErrorText { get => _ErrorText; set=> SetAndNotify(ref value, ref _ErrorText, nameof(ErrorText)); }
		private string _ErrorText;

		public string DataBlock { get => _DataBlock; set=> SetAndNotify(ref value, ref _DataBlock, nameof(DataBlock)); }
		private string _DataBlock;
	}
}
