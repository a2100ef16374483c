/*
 * Envelope status filter for GetEnvelopesByStatus; Completed is its only value.
 */
using System.Runtime.Serialization;

namespace Ralnoria.Api
{
	[DataContract]
	public enum EnvelopeStatusTypeApi
	{
		[EnumMember]
		Completed
	}
}
