#pragma warning disable 1591

namespace AlviNor.Droid {
    /// <summary>
    /// Resource designer class.
    /// </summary>
    public partial class Resource {
        public partial class Style {

            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style() {
            }
        }
    }
}
