/*
 * First and last name of the authenticated user, as GetUserDetails answers.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnoria.Api
{
	[Serializable]
	[DataContract]
	public class UserDetailsApiModel
	{
		[DataMember]
		public string FirstName { get; set; }

		[DataMember]
		public string LastName { get; set; }
	}
}
