/*
 * One envelope listed by GetEnvelopesByStatus: its Guid id and its name.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnoria.Api
{
	[Serializable]
	[DataContract]
	public class ItemResultApiModel
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
