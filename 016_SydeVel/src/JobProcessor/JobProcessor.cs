using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using RegistrationResponse = SydeVel.Workers.Helpers.RegistrationResponse;

namespace JobProcessor
{
    /// <summary>The kinds of job the service runs.</summary>
    public enum JobType
    {
        InitFullSync,
        DailySync,
        HardwareTest,
        HwDeviceList,
        HwDiagList,
        ScheduledScan,
        Notifications,
        BSOD,
        SystemHistoryGetAppCrash,
        SystemHistoryGetHardwareScans,
        SystemHistoryGetSystemChanges
    }

    /// <summary>
    /// A job: its id, the job it belongs to (if any), its cancellation, whether the service started
    /// it itself (internal) or a client asked for it, its kind and its work.
    /// </summary>
    [Serializable]
    public sealed class ZENRILINJob
    {
        public ZENRILINJob(Guid id, FSharpOption<Guid> parentId, CancellationTokenSource cancellation, bool isInternal, JobType jobType, FSharpAsync<Unit> work)
        {
            Id = id;
            ParentId = parentId;
            Cancellation = cancellation;
            IsInternal = isInternal;
            JobType = jobType;
            Work = work;
        }

        public Guid Id { get; }
        public FSharpOption<Guid> ParentId { get; }
        public CancellationTokenSource Cancellation { get; }
        public bool IsInternal { get; }
        public JobType JobType { get; }
        public FSharpAsync<Unit> Work { get; }
    }

    /// <summary>The requests of the job processor agent.</summary>
    [Serializable]
    public abstract class JobProcessorInfo<T>
    {
        internal JobProcessorInfo(int tag) { Tag = tag; }
        /// <summary>0 RegisterJob, 1 StartJob, 2 CancelJob, 3 JobStatus, 4 JobCompleted.</summary>
        public int Tag { get; }

        public static JobProcessorInfo<T> NewRegisterJob(ZENRILINJob job, FSharpAsyncReplyChannel<RegistrationResponse> reply) => new RegisterJob(job, reply);
        public static JobProcessorInfo<T> NewStartJob(Guid item) => new StartJob(item);
        public static JobProcessorInfo<T> NewCancelJob(Guid jobId, FSharpAsyncReplyChannel<bool> reply) => new CancelJob(jobId, reply);
        public static JobProcessorInfo<T> NewJobStatus(Guid jobId, FSharpAsyncReplyChannel<FSharpOption<string>> reply) => new JobStatus(jobId, reply);
        public static JobProcessorInfo<T> NewJobCompleted(Guid item) => new JobCompleted(item);

        public sealed class RegisterJob : JobProcessorInfo<T>
        {
            internal RegisterJob(ZENRILINJob job, FSharpAsyncReplyChannel<RegistrationResponse> reply) : base(0) { Job = job; Reply = reply; }
            public ZENRILINJob Job { get; }
            public FSharpAsyncReplyChannel<RegistrationResponse> Reply { get; }
        }

        public sealed class StartJob : JobProcessorInfo<T>
        {
            internal StartJob(Guid item) : base(1) { Item = item; }
            public Guid Item { get; }
        }

        /// <summary>Replies whether the job was found and cancelled.</summary>
        public sealed class CancelJob : JobProcessorInfo<T>
        {
            internal CancelJob(Guid jobId, FSharpAsyncReplyChannel<bool> reply) : base(2) { JobId = jobId; Reply = reply; }
            public Guid JobId { get; }
            public FSharpAsyncReplyChannel<bool> Reply { get; }
        }

        /// <summary>Replies "Queued", "Delayed" or "Running" for a known job, None for an unknown (or finished) one.</summary>
        public sealed class JobStatus : JobProcessorInfo<T>
        {
            internal JobStatus(Guid jobId, FSharpAsyncReplyChannel<FSharpOption<string>> reply) : base(3) { JobId = jobId; Reply = reply; }
            public Guid JobId { get; }
            public FSharpAsyncReplyChannel<FSharpOption<string>> Reply { get; }
        }

        /// <summary>Posted by the processor itself when a job's work ends (done, failed or cancelled).</summary>
        public sealed class JobCompleted : JobProcessorInfo<T>
        {
            internal JobCompleted(Guid item) : base(4) { Item = item; }
            public Guid Item { get; }
        }
    }
}

namespace Phobos.Reaver.JobProcessing
{
    using JobProcessor;

    /// <summary>
    /// The job processor: it registers jobs, starts them, cancels them and reports their status.
    /// A client's job is refused while another job of its kind is registered (the service's own jobs
    /// are not: the daily sync registers the next day's timer while its sync job runs); a client's
    /// job registered while one of the service's own jobs runs is delayed and started when that job
    /// ends. A job runs on the thread pool with its own cancellation token.
    /// </summary>
    public static class JobProcessing
    {
        private sealed class Entry
        {
            internal ZENRILINJob Job;
            internal bool Running;
            internal FSharpOption<Guid> BlockedBy;
        }

        public static AutoCancelAgent<JobProcessorInfo<object>> createJobProcessor()
        {
            return AutoCancelAgent<JobProcessorInfo<object>>.Start(FSharpFunc<FSharpMailboxProcessor<JobProcessorInfo<object>>, FSharpAsync<Unit>>.FromConverter(
                inbox => Loop(inbox, new Dictionary<Guid, Entry>())));
        }

        private static FSharpAsync<Unit> Loop(FSharpMailboxProcessor<JobProcessorInfo<object>> inbox, Dictionary<Guid, Entry> jobs)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(null), FSharpFunc<JobProcessorInfo<object>, FSharpAsync<Unit>>.FromConverter(msg =>
            {
                try
                {
                    Handle(inbox, jobs, msg);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(ex, "Job processor request failed");
                }
                return Loop(inbox, jobs);
            }));
        }

        private static void Handle(FSharpMailboxProcessor<JobProcessorInfo<object>> inbox, Dictionary<Guid, Entry> jobs, JobProcessorInfo<object> msg)
        {
            switch (msg)
            {
                case JobProcessorInfo<object>.RegisterJob register:
                    register.Reply.Reply(Register(jobs, register.Job));
                    break;
                case JobProcessorInfo<object>.StartJob start:
                    if (jobs.TryGetValue(start.Item, out Entry entry) && !entry.Running && entry.BlockedBy == null)
                    {
                        Run(inbox, entry);
                    }
                    else
                    {
                        Logger.Log.Warn("Job {0} cannot be started (unknown, running or waiting)", start.Item);
                    }
                    break;
                case JobProcessorInfo<object>.CancelJob cancel:
                    bool found = jobs.TryGetValue(cancel.JobId, out Entry toCancel);
                    if (found)
                    {
                        Logger.Log.Info("Cancelling job {0} ({1})", cancel.JobId, toCancel.Job.JobType);
                        toCancel.Job.Cancellation.Cancel();
                        Completed(inbox, jobs, cancel.JobId);
                    }
                    cancel.Reply.Reply(found);
                    break;
                case JobProcessorInfo<object>.JobStatus status:
                    status.Reply.Reply(jobs.TryGetValue(status.JobId, out Entry known)
                        ? FSharpOption<string>.Some(known.Running ? "Running" : known.BlockedBy != null ? "Delayed" : "Queued")
                        : null);
                    break;
                case JobProcessorInfo<object>.JobCompleted completed:
                    Completed(inbox, jobs, completed.Item);
                    break;
            }
        }

        private static RegistrationResponse Register(Dictionary<Guid, Entry> jobs, ZENRILINJob job)
        {
            Entry sameKind = job.IsInternal ? null : jobs.Values.FirstOrDefault(e => e.Job.JobType == job.JobType);
            if (sameKind != null)
            {
                Logger.Log.Info("Job {0} of type {1} refused: job {2} of that type is registered", job.Id, job.JobType, sameKind.Job.Id);
                return RegistrationResponse.NewRegistrationError(Tuple.Create(sameKind.Job.Id, "A job of type " + job.JobType + " is already registered"));
            }
            Entry blocking = job.IsInternal ? null : jobs.Values.FirstOrDefault(e => e.Job.IsInternal && e.Running);
            var entry = new Entry { Job = job, BlockedBy = blocking == null ? null : FSharpOption<Guid>.Some(blocking.Job.Id) };
            jobs[job.Id] = entry;
            if (blocking != null)
            {
                Logger.Log.Info("Job {0} of type {1} waits for job {2}", job.Id, job.JobType, blocking.Job.Id);
                return RegistrationResponse.NewRegistrationSuccessDelayed(Tuple.Create(blocking.Job.Id, job.Id));
            }
            Logger.Log.Info("Job {0} of type {1} registered", job.Id, job.JobType);
            return RegistrationResponse.NewRegistrationSuccess(job.Id);
        }

        private static void Run(FSharpMailboxProcessor<JobProcessorInfo<object>> inbox, Entry entry)
        {
            entry.Running = true;
            Guid id = entry.Job.Id;
            Logger.Log.Info("Starting job {0} ({1})", id, entry.Job.JobType);
            FSharpFunc<Unit, Unit> done = FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                Logger.Log.Info("Job {0} finished", id);
                inbox.Post(JobProcessorInfo<object>.NewJobCompleted(id));
                return null;
            });
            FSharpFunc<Exception, Unit> failed = FSharpFunc<Exception, Unit>.FromConverter(ex =>
            {
                Logger.Log.Error(ex, "Job {0} failed", id);
                inbox.Post(JobProcessorInfo<object>.NewJobCompleted(id));
                return null;
            });
            FSharpFunc<OperationCanceledException, Unit> cancelled = FSharpFunc<OperationCanceledException, Unit>.FromConverter(_ =>
            {
                Logger.Log.Info("Job {0} was cancelled", id);
                inbox.Post(JobProcessorInfo<object>.NewJobCompleted(id));
                return null;
            });
            FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                FSharpAsync.StartWithContinuations(entry.Job.Work, done, failed, cancelled, FSharpOption<CancellationToken>.Some(entry.Job.Cancellation.Token));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            })), null);
        }

        private static void Completed(FSharpMailboxProcessor<JobProcessorInfo<object>> inbox, Dictionary<Guid, Entry> jobs, Guid id)
        {
            if (!jobs.Remove(id))
            {
                return;
            }
            foreach (Entry waiting in jobs.Values.Where(e => e.BlockedBy != null && e.BlockedBy.Value == id).ToList())
            {
                waiting.BlockedBy = null;
                Run(inbox, waiting);
            }
        }
    }
}
