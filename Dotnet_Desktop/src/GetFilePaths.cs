/*
 * Declares an empty class; there is nothing here to run.
 */
namespace Dotnet_Desktop
{
    class GetFilePaths
    {
    }
}
