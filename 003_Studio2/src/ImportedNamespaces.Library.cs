// Namespaces the motion library files import but no type of the program is declared in: declared so that their using
// directives resolve.
namespace Studio2.Scripts.Views.DashboardView.UI.DashboardPlayer
{
}
