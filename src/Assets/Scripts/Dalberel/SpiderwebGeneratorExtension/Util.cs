using System.Reflection;
namespace Dalberel.SpiderwebGeneratorExtension
{
    public static class Util
    {
        // Copies a [Serializable] parameter class (Anchor, ShaderParams): all their fields are values.
        public static T Clone<T>(T source)
        {
            if (source == null)
                return default(T);

            // MemberwiseClone is protected on object, so reflection is the way to call it for any
            // T.
            MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return (T)memberwiseClone.Invoke(source, null);
        }
    }
}
