/*
 * Serializable app class whose private constructor is reached only through Instance.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract( Name = "FenreRaNotifClient", Namespace = "Ozeki" )]
	public partial class FenreRaNotifClient: FenreRa
	{
		private FenreRaNotifClient() {
		}
	}
}
