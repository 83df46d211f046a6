// Namespace imported by MixpanelPropertiesBuilder; no type of it is used yet.
namespace Entities.Enums
{
}
