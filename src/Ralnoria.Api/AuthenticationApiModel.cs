/*
 * Credentials sent with every RalnoriaApiClient call: an API key and a user email.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnoria.Api
{
	[Serializable]
	[DataContract]
	public class AuthenticationApiModel
	{
		[DataMember]
		public string Key { get; set; }

		[DataMember]
		public string UserEmail { get; set; }
	}
}
