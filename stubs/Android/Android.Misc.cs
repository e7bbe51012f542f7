// Stand-in of Android for this project: toasts, graphics, cookies, the log, resource ids, kept in memory.
using System;
using System.Collections.Generic;

namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            public const int StatNotifyChat = 17301648;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        public static readonly List<string> Shown = new List<string>();

        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            Shown.Add(text);
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static explicit operator int(Color color) => color.argb;
    }

    public class Bitmap
    {
        internal Bitmap(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Content.Res.Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Graphics.Drawables
{
    // The project imports this namespace but uses nothing from it; a namespace needs one type to exist.
    public class Drawable
    {
    }
}

namespace Android.Webkit
{
    public class CookieManager
    {
        // Per URL, the cookies as "name=value", in the order they were first set.
        private readonly Dictionary<string, List<string>> cookies = new Dictionary<string, List<string>>();

        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        // Host step: the user clears the browser's cookies.
        public void RemoveAllCookie()
        {
            cookies.Clear();
        }

        public string GetCookie(string url) => cookies.TryGetValue(url, out var list) ? string.Join("; ", list) : null;

        /// <summary>
        /// Keeps only name=value and drops attributes such as Expires or Path, unlike Android,
        /// which honours them.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            var cookie = value.Split(';')[0].Trim();
            var name = cookie.Split('=')[0];
            if (!cookies.TryGetValue(url, out var list))
            {
                cookies[url] = list = new List<string>();
            }
            var index = list.FindIndex(c => c.Split('=')[0] == name);
            if (index < 0)
            {
                list.Add(cookie);
            }
            else
            {
                list[index] = cookie;
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Lines go to an in-memory list, unlike Android, which writes to logcat.
    /// </summary>
    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();

        public static void Debug(string tag, string msg) => Lines.Add("D/" + tag + ": " + msg);
        public static void Info(string tag, string msg) => Lines.Add("I/" + tag + ": " + msg);
        public static void Warn(string tag, string msg) => Lines.Add("W/" + tag + ": " + msg);
        public static void Error(string tag, string msg) => Lines.Add("E/" + tag + ": " + msg);
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
        }

        public bool IsApplication { get; set; }
    }
}
