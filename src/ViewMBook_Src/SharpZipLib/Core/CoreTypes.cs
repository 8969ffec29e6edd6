/*
 * Delegate signatures for file and directory scan callbacks and for failure reports, plus
 * interfaces that transform entry names and match names against a filter.
 */
namespace ICSharpCode.SharpZipLib.Core
{
	public delegate void DirectoryFailureDelegate(object sender, ScanFailureEventArgs e);

	public delegate void FileFailureDelegate(object sender, ScanFailureEventArgs e);

	public delegate void ProcessDirectoryDelegate(object Sender, DirectoryEventArgs e);

	public delegate void ProcessFileDelegate(object sender, ScanEventArgs e);

	public interface INameTransform
	{
		string TransformFile(string name);

		string TransformDirectory(string name);
	}

	public interface IScanFilter
	{
		bool IsMatch(string name);
	}
}
