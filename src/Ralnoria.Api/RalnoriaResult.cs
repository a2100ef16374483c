/*
 * Wraps a value of type T with a success flag, error message, error code and request id, each
 * marked as a data contract member.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ralnoria.Api
{
	[Serializable]
	[DataContract]
	public class RalnoriaResult<T>
	{
		public RalnoriaResult() { }

		/// <summary>
		/// RequestId is not set here and stays null until assigned.
		/// </summary>
		public RalnoriaResult(T response, string message, bool isSuccessful, int errorCode)
		{
			this.Result = response;
			this.ErrorMessage = message;
			this.IsSuccessful = isSuccessful;
			this.ErrorCode = errorCode;
		}

		[DataMember]
		public string ErrorMessage { get; set; }

		[DataMember]
		public bool IsSuccessful { get; set; }

		[DataMember]
		public T Result { get; set; }

		[DataMember]
		public int ErrorCode { get; set; }

		[DataMember]
		public String RequestId { get; set; }
	}
}
