/*
 * Carries signature disclosure text and a flag to force its download, both marked as data contract
 * members.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnoria.Api
{
	[Serializable]
	[DataContract]
	public class SignatureDisclosureApiModel
	{
		[DataMember]
		public string SignatureDisclosure { get; set; }

		[DataMember]
		public bool ForceSignatureDisclosureDownload { get; set; }
	}
}
