/*
 * One user in the GetOrganizationUsers answer, known only by email.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnoria.Api
{
	[Serializable]
	[DataContract]
	public class OrganizationUserApiModel
	{
		[DataMember]
		public string Email { get; set; }
	}
}
