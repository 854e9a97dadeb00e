/*
 * Collects the files that match a pattern from a directory and from each ancestor up to the root,
 * with the nearest directory first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalleRio;

public static class DirectoryInfoExtensions
{
	public static IEnumerable<FileInfo> GetFilesIncludingParentDirectories(this DirectoryInfo directoryInfo, string searchPattern)
	{
		List<FileInfo> list = new List<FileInfo>();
		// Parent is null at the root, which ends the walk.
		for (DirectoryInfo current = directoryInfo; current.IsNotNull(); current = current.Parent)
		{
			FileInfo[] files = current.GetFiles(searchPattern, SearchOption.TopDirectoryOnly);
			if (files.Any())
			{
				list.AddRange(files);
			}
		}
		return list;
	}
}
