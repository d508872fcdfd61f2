// EnvironmentMenu.cs imports this namespace; the environment types themselves stay global, since
// other files use them without the import.
namespace Environments
{
}
