// The file system editor of a Visual Studio setup project (.vdproj), as the wizards see it: the
// new-project wizard closes a window whose object is one. Visual Studio's setup-project designer
// is not here, so nothing implements it.
namespace ObroVik.Projects.Common
{
	internal interface IVsdFileSystemEditor
	{
	}
}
