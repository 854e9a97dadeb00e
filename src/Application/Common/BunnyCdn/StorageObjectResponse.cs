/*
 * Data holder for one storage entry: its path, full path, name and directory flag.
 */
namespace DalleRio.Application.Common.BunnyCdn;

public class StorageObjectResponse
{
    public string Path { get; set; }

    public string FullPath { get; set; }

    public string ObjectName { get; set; }

    public bool IsDirectory { get; set; }
}
