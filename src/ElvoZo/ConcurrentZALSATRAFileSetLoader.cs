/*
 * Gathers the outcome of loading a set of files. A static entry point forwards to a generic
 * loader, whose result is a LoadedFileSet. That set pairs each successfully loaded path with its
 * object and keeps each failure as a path with its exception. Callers then ask the set for single
 * objects, for all objects or for the errors. The all-or-nothing accessors throw
 * ConcurrentFileSetLoaderException if even one file failed, while ParseResultsOfAllSuccesses and
 * Exceptions work on partial results.
 */
using System.Collections.Immutable;

namespace ElvoZo
{
    public static class ConcurrentFileSetLoader
    {
        /// <summary>
        /// Passes every argument through unchanged to the generic class's Load, so all loading
        /// behaviour lives there.
        /// </summary>
        public static LoadedFileSet<TLoadedFile, TFilePath> Load<TLoadedFile, TFilePath>(IEnumerable<TFilePath> initialFiles,
                                                                                         int workerConcurrency,
                                                                                         Func<TFilePath, bool> loadAfreshFunc,
                                                                                         ConcurrentFileSetLoader<TLoadedFile, TFilePath>.FileLoadFuncDelegate loadFile,
                                                                                         ConcurrentFileSetLoader<TLoadedFile, TFilePath>.ForEachReferencedFileDelegate forEachReferencedFileDo,
                                                                                         AccessCheckDelegate<TFilePath> accessCheck,
                                                                                         ConcurrentFileSetLoader<TLoadedFile, TFilePath>.TFilePathToUIStringDelegate filePathToUIString) where TLoadedFile : class =>
            ConcurrentFileSetLoader<TLoadedFile, TFilePath>.Load(initialFiles, workerConcurrency, loadAfreshFunc, loadFile, forEachReferencedFileDo, accessCheck, filePathToUIString);
    }

    /// <summary>
    /// One failed file: the path that was being loaded and the exception raised for it.
    /// </summary>
    public class FileFailure<TFilePath>(TFilePath filePath, Exception exception)
    {
        public readonly TFilePath FilePath = filePath;
        public readonly Exception Exception = exception;
    }

    public class LoadedFileSet<TLoadedFile, TFilePath>(ConcurrentFileSetLoader<TLoadedFile, TFilePath>.TFilePathToUIStringDelegate filePathToUIStringDelegate,
                                                       ImmutableDictionary<TFilePath, TLoadedFile> successes,
                                                       IEnumerable<FileFailure<TFilePath>> fileFailures) where TLoadedFile : class
    {
        readonly ConcurrentFileSetLoader<TLoadedFile, TFilePath>.TFilePathToUIStringDelegate m_filePathToUIString = filePathToUIStringDelegate;
        public readonly ImmutableDictionary<TFilePath, TLoadedFile> Successes = successes;
        /// <summary>
        /// Failures are sorted by exception message, so when the messages are distinct, which
        /// failure comes first does not depend on the order in which loads finished.
        /// </summary>
        public readonly ImmutableArray<FileFailure<TFilePath>> FileFailures =
                fileFailures.OrderBy(ff => ff.Exception.Message).ToImmutableArray();

        /// <summary>
        /// Does nothing when there are no failures; otherwise it rethrows the stored exception
        /// object of the failure whose message sorts first.
        /// </summary>
        public void ThrowFirstError()
        {
            if (FileFailures.Any())
            {
                throw FileFailures.First().Exception;
            }
        }
        
        public TLoadedFile GetObjectForFile(TFilePath filePath)
        {
            if (Successes.TryGetValue(filePath, out var loadedFile))
            {
                return loadedFile;
            }

            // Separates a path that was tried and failed from one that was never in the set; paths
            // are matched with TFilePath's Equals.
            if (FileFailures.Any(ff => ff.FilePath.Equals(filePath)))
            {
                throw new ConcurrentFileSetLoaderException($"No object is available for the file because the file failed to load.");
            }

            throw new ConcurrentFileSetLoaderException($"No object is available for the file path because the path is not found.");
        }
        
        /// <summary>
        /// Lazy: nothing is looked up until the result is enumerated, and the first missing or
        /// failed path throws at that point, after the earlier pairs have already been yielded.
        /// </summary>
        public IEnumerable<(TFilePath filePath, TLoadedFile LoadResult)> GetAllObjects(IEnumerable<TFilePath> filePaths) =>
            filePaths.Select(filePath => (filePath, GetObjectForFile(filePath)));
        
        /// <summary>
        /// The failure check runs when the property is read, not when the result is enumerated, so
        /// a set with any failure throws even if the caller never iterates.
        /// </summary>
        public IEnumerable<(TFilePath filePath, TLoadedFile LoadResult)> ParseResultsOfAllLoadedFiles =>
            FileFailures.Any() ? throw new ConcurrentFileSetLoaderException($"Cannot iterate all files because some failed to load.") : ParseResultsOfAllSuccesses;
        
        public IEnumerable<(TFilePath filePath, TLoadedFile LoadResult)> ParseResultsOfAllSuccesses
        {
            get
            {
                foreach (var (filePath, parseResult) in Successes)
                {
                    yield return (filePath, parseResult);
                }
            }
        }
        
        public ImmutableDictionary<TFilePath, TLoadedFile> DictionaryOfParseResults =>
            FileFailures.Any() ? throw new ConcurrentFileSetLoaderException($"Cannot iterate all files because some failed to load.") : Successes;
        
        public IEnumerable<Exception> Exceptions => FileFailures.Select(pair => pair.Exception);
    }
}
