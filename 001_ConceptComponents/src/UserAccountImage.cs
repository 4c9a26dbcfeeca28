using Concept.Utils;

namespace Concept.Components
{
    /// <summary>
    /// BaseUser defaults AccountImage to Monitor (0). The explicit numbers fix each member's stored
    /// integer value.
    /// </summary>
    public enum UserAccountImage
    {
        [EnumIntlName("Concept.Components.UserAccountImage.Monitor", "Monitor")]
        Monitor = 0,
        [EnumIntlName("Concept.Components.UserAccountImage.Operator", "Operator")]
        Operator = 1,
        [EnumIntlName("Concept.Components.UserAccountImage.Manager", "Manager")]
        Manager = 2,
        [EnumIntlName("Concept.Components.UserAccountImage.Admin", "Admin")]
        Admin = 3,
    }
}
