/*
 * Callback that receives a resource folder path. ApplyAnyFileSystemChanges calls each collected
 * callback, in order, once conversion is done.
 */
using RenveLix;

namespace ElvoZo.Versioning;

public delegate void VersionChangeFileSystemUpdaterFunction(string resourceFolderPath);
