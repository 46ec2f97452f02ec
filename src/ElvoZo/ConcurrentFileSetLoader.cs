/*
 * Loads a set of files and, transitively, the files they reference, using a fixed number of
 * polling worker tasks that share one immutable state snapshot. Load seeds a stack with the
 * initial paths. Each worker claims a path through TryGetJob, awaits the load callback, scans the
 * result for references and vets each one with the access check. It then records either a success,
 * which pushes the allowed references for later claiming, or a failure. Every state change builds
 * a new OptimisticLockingSwitchables and swaps it in with ImmutableInterlocked.Update, so a reader
 * always sees a whole snapshot. Workers stop once nothing is queued and nothing is in flight, and
 * Load returns the successes and failures.
 */
using QuariLia;
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace ElvoZo
{
    /// <summary>
    /// Callers reach this only through the static Load; one instance lives for a single Load call
    /// and is shared by all of its worker tasks.
    /// </summary>
    public class ConcurrentFileSetLoader<TLoadedFile, TFilePath> where TLoadedFile : class
    {
        // Mutable state, protected by optimistic locking:
        OptimisticLockingSwitchables m_state;

        // Const, inter-thread-safe members.
        // Lock-free by contract.
        readonly Func<TFilePath, bool> m_loadAfreshFunc;
        readonly ForEachReferencedFileDelegate m_forEachReferencedFileDo;  // This is a user callback that will find out-references.
        /// <summary>
        /// A non-null Exception returned by this callback counts as a veto for that reference; null
        /// lets the reference be queued.
        /// </summary>
        readonly AccessCheckDelegate<TFilePath> m_accessCheck; // This is a user callback that can veto outward references.
        readonly TFilePathToUIStringDelegate m_filePathToUIStringFunc; // This is a user callback for UI strings from TFilePath

        // Private constructor; use the static Load method.
        ConcurrentFileSetLoader(IEnumerable<TFilePath> initialFilePaths,
                                Func<TFilePath, bool> loadAfreshFunc,
                                ForEachReferencedFileDelegate forEachReferencedFileDo,
                                AccessCheckDelegate<TFilePath> accessCheck,
                                TFilePathToUIStringDelegate filePathToUIString)
        {
            m_loadAfreshFunc = loadAfreshFunc;
            m_forEachReferencedFileDo = forEachReferencedFileDo;
            m_accessCheck = accessCheck;
            m_filePathToUIStringFunc = filePathToUIString;
            // Only the work stack starts non-empty. PushRange pushes in order, so initial paths
            // [a, b, c] leave c on top, and c is claimed first.
            m_state = new OptimisticLockingSwitchables(
                successes: ImmutableDictionary<TFilePath, TLoadedFile>.Empty,
                failedFilePaths: ImmutableHashSet<TFilePath>.Empty,
                fileFailures: ImmutableStack<FileFailure<TFilePath>>.Empty,
                filesInFlight: ImmutableArray<TFilePath>.Empty,
                toConsiderLoading: ImmutableStack<TFilePath>.Empty.PushRange(initialFilePaths)
            );
        }

        /// <summary>
        /// Blocks the caller until every worker finishes. Each worker loops: claim a path, load it,
        /// vet its references, store the outcome.
        /// </summary>
        public static LoadedFileSet<TLoadedFile, TFilePath> Load(IEnumerable<TFilePath> initialFiles,
                                                                 int workerConcurrency,
                                                                 Func<TFilePath, bool> loadAfreshFunc,
                                                                 FileLoadFuncDelegate loadFile,
                                                                 ForEachReferencedFileDelegate forEachReferencedFileDo,
                                                                 AccessCheckDelegate<TFilePath> accessCheck,
                                                                 TFilePathToUIStringDelegate filePathToUIStringDelegate)
        {
            ConcurrentFileSetLoader<TLoadedFile, TFilePath> loader = new ConcurrentFileSetLoader<TLoadedFile, TFilePath>(
                initialFiles, loadAfreshFunc, forEachReferencedFileDo, accessCheck, filePathToUIStringDelegate
            );

            List<Task> tasks = new List<Task>();
            // Each iteration starts one worker on the thread pool; all workers share the same
            // loader and therefore the same state.
            for (var ii = 0; ii < workerConcurrency; ++ii)
            {
                Task task = Task.Run(async () =>
                {
                    // A worker keeps polling while any file is still in flight, because that load
                    // may still push new references onto the queue.
                    while (!loader.LoaderTasksShouldTerminateNow())
                    {
                        if (!loader.TryGetJob(out TFilePath filePath))
                        {
                            // Nothing is claimable right now, so the worker backs off briefly
                            // instead of spinning, then re-checks termination.
                            await Task.Delay(5);
                            continue;
                        }

                        // At this point, loader has (atomically) noted that this
                        // filePath is in-flight, and this is the task where the load will happen:
                        try
                        {
                            // Exceptions from the load callback, the reference scan or the store
                            // calls below all land in the catch block.
                            TLoadedFile loadedFile = await loadFile(filePath);
                            ( List<TFilePath> outwardReferences, List<Exception> referenceFailures) =
                                GetOutwardReferenceAndAccessFailuresFrom(filePath, loadedFile, forEachReferencedFileDo, accessCheck);
                            // Any vetoed reference turns the whole file into a failure; its
                            // allowed references are then dropped and not queued.
                            if (referenceFailures == null)
                                loader.StoreCompletedFileResult(filePath, loadedFile, outwardReferences);
                            else
                                loader.StoreFileExceptionResult(filePath, referenceFailures);
                        }
                        catch (Exception ex)
                        {
                            // Capture a faulted Task into the list of failures:
                            loader.StoreFileExceptionResult(filePath, new Exception[] { ex });
                        };
                    };
                });
                tasks.Add(task);
            }
            // No worker is cancelled, so this returns only after every worker has seen an empty
            // queue and no files in flight.
            Task.WaitAll(tasks.ToArray());

            // Read the final `OptimisticLockingSwitchables` from m_state:
            OptimisticLockingSwitchables finalState = System.Threading.Volatile.Read(in loader.m_state);

            // Return the final results:
            return new LoadedFileSet<TLoadedFile, TFilePath>(filePathToUIStringDelegate, finalState.Successes, finalState.FileFailures);
        }

        bool LoaderTasksShouldTerminateNow()
        {
            // Both conditions are read from one snapshot, so they are consistent with each other.
            OptimisticLockingSwitchables current = System.Threading.Volatile.Read(in m_state);
            return current.FilesInFlight.IsEmpty && current.ToConsiderLoading.IsEmpty;
        }

        /// <summary>
        /// Claims the next loadable path, if any, atomically moving it from the queue to the
        /// in-flight list.
        /// </summary>
        bool TryGetJob(out TFilePath filePath)
        {
            TFilePath localFilePath = default;
            bool result = false;

            // Update may run this lambda more than once when another worker swaps the state first.
            // The locals and the m_loadAfreshFunc calls are redone on each attempt, and only the
            // values from the committed attempt survive.
            ImmutableInterlocked.Update(ref m_state, current => {
                ImmutableStack<TFilePath> updatedConsiderations = current.ToConsiderLoading;
                while (!updatedConsiderations.IsEmpty)
                {
                    updatedConsiderations = updatedConsiderations.Pop(out TFilePath currentFilePath);
                    // Paths already in flight, loaded or failed, and paths the load-afresh
                    // callback rejects, are popped and discarded. Example: queue [x (top), y] with
                    // x already loaded and y new gives in-flight [y] and an empty queue.
                    if (current.IsNew(currentFilePath) && m_loadAfreshFunc(currentFilePath))
                    {
                        var updatedFilesInFlightList = current.FilesInFlight.Add(currentFilePath);
                        localFilePath = currentFilePath;
                        result = true;
                        return current.WithNewJobTakenChanges(updatedConsiderations, updatedFilesInFlightList);
                    }
                }
                // No candidate was found; the discarded entries are still committed so later calls
                // don't re-examine them.
                localFilePath = default;
                result = false;
                return current.WithStackAdjustment(updatedConsiderations);
            });

            filePath = localFilePath;
            return result;
        }

        /// <summary>
        /// A list with no entries comes back as null, so the caller tests ReferenceFailures for
        /// null to mean that no reference was vetoed.
        /// </summary>
        static (List<TFilePath> OkOutwardReferences, List<Exception> ReferenceFailures) GetOutwardReferenceAndAccessFailuresFrom(
            TFilePath referrerFilePath,
            TLoadedFile referrerFileImage,
            ForEachReferencedFileDelegate forEachReferencedFileDo,
            AccessCheckDelegate<TFilePath> accessCheck)
        {
            List<TFilePath> okOutwardReferences = null;
            List<Exception> outwardReferenceFailures = null;
            // Each reference is checked against the referrer independently; one veto doesn't stop
            // the scan, so all vetoes are collected.
            forEachReferencedFileDo(referrerFileImage, referencedFilePath =>
            {
                Exception result = accessCheck(referrerFilePath, referencedFilePath);
                if (result != null)
                {
                    if (outwardReferenceFailures == null)
                        outwardReferenceFailures = new List<Exception>();
                    outwardReferenceFailures.Add(result);
                }
                else
                {
                    if (okOutwardReferences == null)
                        okOutwardReferences = new List<TFilePath>();
                    okOutwardReferences.Add(referencedFilePath);
                }
            });
            return (okOutwardReferences, outwardReferenceFailures);
        }

        /// <summary>
        /// Moves a loaded file from in-flight to successes and pushes its allowed references for
        /// later claiming. Throws unless the path is in flight and has no recorded outcome.
        /// </summary>
        void StoreCompletedFileResult(TFilePath filePath, TLoadedFile loadedFile, IEnumerable<TFilePath> outwardReferences)
        {
            ImmutableInterlocked.Update(ref m_state, current => {
                // These checks throw from inside the Update lambda, so the state is left
                // unchanged.
                if (current.Successes.ContainsKey(filePath))
                    throw FileException(filePath, "ConcurrentFileSetLoader has failed because file is already successfully loaded.");
                if (current.FailedFilePaths.Contains(filePath))
                    throw FileException(filePath, "ConcurrentFileSetLoader has failed because file is already marked as failed.");
                if (!current.FilesInFlight.Contains(filePath))
                    throw FileException(filePath, "ConcurrentFileSetLoader has failed.  This file cannot be recorded as loaded, as it wasn't in-flight.");

                var updatedFilesInFlight = current.FilesInFlight.Remove(filePath);
                var updatedSuccesses = current.Successes.Add(filePath, loadedFile);
                var updatedConsiderations = current.ToConsiderLoading;
                // A null list means the file had no allowed references.
                if (outwardReferences != null)
                    updatedConsiderations = updatedConsiderations.PushRange(outwardReferences);

                return current.WithSuccess(updatedFilesInFlight, updatedSuccesses, updatedConsiderations);
            });
        }

        /// <summary>
        /// Records one FileFailure per exception and marks the path failed, so it is never claimed
        /// again.
        /// </summary>
        void StoreFileExceptionResult(TFilePath filePath, IEnumerable<Exception> exceptionResults)
        {
            ImmutableInterlocked.Update(ref m_state, current => {
                if (current.Successes.ContainsKey(filePath))
                    throw FileException(filePath, "ConcurrentFileSetLoader has failed because file is already successfully loaded.");
                if (current.FailedFilePaths.Contains(filePath))
                    throw FileException(filePath, "ConcurrentFileSetLoader has failed because file is already marked as failed.");
                if (!current.FilesInFlight.Contains(filePath))
                    throw FileException(filePath, "ConcurrentFileSetLoader has failed.  This file cannot be recorded as loaded, as it wasn't in-flight.");

                var updatedFilesInFlight = current.FilesInFlight.Remove(filePath);
                var updatedFailedFilePaths = current.FailedFilePaths.Add(filePath);
                // This Select is lazy; Update can run the lambda more than once, and each run
                // re-enumerates exceptionResults.
                var newFailures = exceptionResults.Select(ex => new FileFailure<TFilePath>(filePath, ex));
                var updatedFileFailures = current.FileFailures.PushRange(newFailures);

                // ToConsiderLoading stays as it is, because a failed file contributes no
                // references.
                return current.WithFailure(updatedFilesInFlight, updatedFailedFilePaths, updatedFileFailures);
            });
        }

        /// <summary>
        /// Prefixes the message with the path's UI string for the bookkeeping-check exceptions
        /// above.
        /// </summary>
        System.Exception FileException(TFilePath filePath, string message)
        {
            return new ConcurrentFileSetLoaderException(
                ExceptionFileMessage(m_filePathToUIStringFunc(filePath), message)
            );
        }

        static string ExceptionFileMessage(string filePath, string message)
        {
            // Example: ("a.txt", "(EOF)") gives "a.txt(EOF)", while ("a.txt", "bad") gives "a.txt:
            // bad".
            string sep = message.StartsWith("(") ? "" : ": "; // Parenthetic like "(EOF)" or "(start-of-file)" do not get a colon.
            return filePath + sep + message;
        }

        /// <summary>
        /// Builds one header line plus one "- " line per denied path, joined with
        /// Environment.NewLine; referrer a with denied [b, c] gives three lines.
        /// </summary>
        string AccessDeniedReportFor(TFilePath referrerFilePath, List<TFilePath> outwardReferenceAccessViolations)
        {
            List<string> reportLines = new List<string>();
            reportLines.Add(m_filePathToUIStringFunc(referrerFilePath) + ": Access denied to:");
            foreach (TFilePath deniedFilePath in outwardReferenceAccessViolations)
            {
                string refName = m_filePathToUIStringFunc(deniedFilePath);
                reportLines.Add("- " + refName);
            }
            return string.Join(Environment.NewLine, reportLines);
        }

        /// <summary>
        /// Immutable snapshot of all loader state. Each transition builds a new instance, which
        /// lets ImmutableInterlocked.Update swap it with a single compare-and-exchange.
        /// </summary>
        class OptimisticLockingSwitchables
        {
            public readonly ImmutableStack<TFilePath> ToConsiderLoading;
            /// <summary>
            /// Because this is an ImmutableArray, Contains and Remove scan linearly, and Remove
            /// drops the first matching entry.
            /// </summary>
            public readonly ImmutableArray<TFilePath> FilesInFlight;
            public readonly ImmutableDictionary<TFilePath, TLoadedFile> Successes;
            public readonly ImmutableHashSet<TFilePath> FailedFilePaths;
            /// <summary>
            /// Because this is a stack, enumeration yields the most recently pushed failure first.
            /// </summary>
            public readonly ImmutableStack<FileFailure<TFilePath>> FileFailures;

            public OptimisticLockingSwitchables(
                ImmutableDictionary<TFilePath, TLoadedFile> successes,
                ImmutableHashSet<TFilePath> failedFilePaths,
                ImmutableStack<FileFailure<TFilePath>> fileFailures,
                ImmutableArray<TFilePath> filesInFlight,
                ImmutableStack<TFilePath> toConsiderLoading)
            {
                Successes = successes;
                FailedFilePaths = failedFilePaths;
                FileFailures = fileFailures;
                FilesInFlight = filesInFlight;
                ToConsiderLoading = toConsiderLoading;
            }

            /// <summary>
            /// A path is new only if it is in none of the three outcome sets; this keeps a path
            /// referenced by several files from being loaded twice.
            /// </summary>
            public bool IsNew(TFilePath filePath) => !FilesInFlight.Contains(filePath) && !Successes.ContainsKey(filePath) && !FailedFilePaths.Contains(filePath);

            /// <summary>
            /// Claiming a job changes only the queue and the in-flight list.
            /// </summary>
            internal OptimisticLockingSwitchables WithNewJobTakenChanges(ImmutableStack<TFilePath> updatedConsiderations, ImmutableArray<TFilePath> updatedFilesInFlightList)
            {
                return new OptimisticLockingSwitchables(
                    this.Successes,
                    this.FailedFilePaths,
                    this.FileFailures,
                    updatedFilesInFlightList,
                    updatedConsiderations
                );
            }

            internal OptimisticLockingSwitchables WithSuccess(ImmutableArray<TFilePath> updatedFilesInFlight, ImmutableDictionary<TFilePath, TLoadedFile> updatedSuccesses, ImmutableStack<TFilePath> updatedConsiderations)
            {
                return new OptimisticLockingSwitchables(
                    successes: updatedSuccesses,
                    failedFilePaths: this.FailedFilePaths,
                    fileFailures: this.FileFailures,
                    filesInFlight: updatedFilesInFlight,
                    toConsiderLoading: updatedConsiderations
                );
            }


            internal OptimisticLockingSwitchables WithFailure(ImmutableArray<TFilePath> updatedFilesInFlight, ImmutableHashSet<TFilePath> updatedFailedFilePaths, ImmutableStack<FileFailure<TFilePath>> updatedFileFailures)
            {
                return new OptimisticLockingSwitchables(
                    successes: this.Successes,
                    failedFilePaths: updatedFailedFilePaths,
                    fileFailures: updatedFileFailures,
                    filesInFlight: updatedFilesInFlight,
                    toConsiderLoading: this.ToConsiderLoading
                );
            }

            /// <summary>
            /// Commits a queue that had entries popped without a claim.
            /// </summary>
            internal OptimisticLockingSwitchables WithStackAdjustment(ImmutableStack<TFilePath> stack)
            {
                return new OptimisticLockingSwitchables(
                    successes: this.Successes,
                    failedFilePaths: this.FailedFilePaths,
                    fileFailures: this.FileFailures,
                    filesInFlight: this.FilesInFlight,
                    toConsiderLoading: stack
                );
            }

        }



        /// <summary>
        /// Loads one path asynchronously; a thrown or faulted result is recorded as that file's
        /// failure.
        /// </summary>
        public delegate Task<TLoadedFile> FileLoadFuncDelegate(TFilePath filePath);
        /// <summary>
        /// Calls onReferenceFound once for each path referenced by the loaded file.
        /// </summary>
        public delegate void ForEachReferencedFileDelegate(TLoadedFile fileToScanForReferences,
                                                           Action<TFilePath> onReferenceFound);

        /// <summary>
        /// Used only to build exception and report text.
        /// </summary>
        public delegate string TFilePathToUIStringDelegate(TFilePath filePath);
    }

    /// <summary>
    /// Extension methods for ImmutableStack.
    /// </summary>
    public static class ImmutableStackExtensions
    {
        /// <summary>
        /// As per C++ back_inserter
        /// </summary>
        public static ImmutableStack<T> PushRange<T>(this ImmutableStack<T> stack, IEnumerable<T> input)
        {
            // Pushes items in enumeration order, so the last item ends up on top; an empty input
            // returns the original stack.
            ImmutableStack<T> result = stack;
            foreach (T item in input)
                result = result.Push(item);
            return result;
        }
    }

    /// <summary>
    /// Thrown when the loader's own bookkeeping checks fail.
    /// </summary>
    public class ConcurrentFileSetLoaderException : Exception
    {
        public ConcurrentFileSetLoaderException(string message) : base(message) { }
    }

    public class ConcurrentFileSetLoaderAccessException : Exception
    {
        public ConcurrentFileSetLoaderAccessException(string message) : base(message) { }
    }
    /// <summary>
    /// Keeps the referrer and denied paths with the message; catching the non-generic base works
    /// for any TFilePath.
    /// </summary>
    public class ConcurrentFileSetLoaderAccessException<TFilePath> : ConcurrentFileSetLoaderAccessException
    {
        TFilePath ReferrerFilePath, DeniedFilePath;
        public ConcurrentFileSetLoaderAccessException(string message, TFilePath referrerFilePath, TFilePath deniedFilePath) : base(message)
        {
            ReferrerFilePath = referrerFilePath;
            DeniedFilePath = deniedFilePath;
        }
    }
}
