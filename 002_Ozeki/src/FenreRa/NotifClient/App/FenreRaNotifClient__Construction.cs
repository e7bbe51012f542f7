/*
 * An internal class whose only member is an empty public constructor.
 */
using Ozeki;
namespace FenreRa.NotifClient.App
{
	internal class FenreRaNotifClient__Construction
	{
		public FenreRaNotifClient__Construction() {
		}
	}
}
