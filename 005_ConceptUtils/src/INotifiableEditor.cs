/*
 * Editor contract that receives notifications and reports the outcome through a by-reference flag.
 */
namespace Concept.Utils
{
    public interface INotifiableEditor
    {
        void Notification(EditorNotification notification, ref bool result);
    }
}
