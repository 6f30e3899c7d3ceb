/*
 * Carries one request: when it was made, the sender's code, the request type and its payload as a
 * string, each set through SetAndNotify.
 */
using System;

using EldaTo.Toolbox;


namespace VelteRa.Common
{
	public class RequestDatagram : DataModel
	{
		public DateTime TimeStamp { get => _TimeStamp; set=> SetAndNotify(ref value, ref _TimeStamp, nameof(TimeStamp)); }
        private DateTime _TimeStamp;

		public string SenderCode { get => _SenderCode; set=> SetAndNotify(ref value, ref _SenderCode, nameof(SenderCode)); }
		private string _SenderCode;

		public RequestTypes RequestType { get => _RequestType; set=> SetAndNotify(ref value, ref _RequestType, nameof(RequestType)); }
		private RequestTypes _RequestType;

		public string DataBlock { get => _DataBlock; set=> SetAndNotify(ref value, ref _DataBlock, nameof(DataBlock)); }
		private string _DataBlock;
	}
}
