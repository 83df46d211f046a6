// Namespaces the actor-profile files import but no type of the program is declared in (see survey part 5, B): declared
// so that their using directives resolve.
namespace Assets.Studio2.Scripts.Models.EventListGeneric
{
}

namespace Assets.Studio2.Scripts.Utilities.Analytics
{
}

namespace Studio2.Scripts.Utilities.Analytics
{
}

namespace StudioRuntimes.Constants
{
}
