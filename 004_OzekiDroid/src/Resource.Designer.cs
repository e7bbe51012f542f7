#pragma warning disable 1591

namespace Ozeki.Droid
{
    public partial class Resource
    {
        public partial class Mipmap
        {
            public static int square = 0x7f0d0000;
        }
    }
}
#pragma warning restore 1591
