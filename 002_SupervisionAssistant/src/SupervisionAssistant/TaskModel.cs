/*
 * Wraps a TASK row as an observable item for data binding. Progress is copied from the row once at
 * construction and then held locally, so later changes to this model's ProgressPercentage are not
 * written back to the row. Each setter raises change notices for the derived flags that read it,
 * so CanDownload, CanUpload and Completed refresh in the view.
 */
using GalaSoft.MvvmLight;
using System;

namespace SupervisionAssistant
{
    public class TaskModel : ObservableObject
    {
        private TASK task;
        private bool isExecuting;
        public TaskModel(TASK task)
        {
            this.task = task;
            this.ProgressPercentage = task.ProgressPercentage;
        }
        public TASK Task { get { return task; } }
        public string FileName { get { return task.FileName; } }
        public DateTime? CreateTime
        {
            get
            {
                // A missing or unparseable time gives null rather than throwing.
                if (!string.IsNullOrEmpty(task.CreateTime))
                {
                    DateTime t;
                    if (DateTime.TryParse(task.CreateTime, out t))
                    {
                        return t;
                    }
                    return null;
                }
                return null;
            }
        }
        public bool IsExecuting
        {
            get { return isExecuting; }
            set
            {
                isExecuting = value;
                RaisePropertyChanged(() => IsExecuting);
                // CanDownload and CanUpload both read IsExecuting, so the view is told to
                // re-evaluate them.
                RaisePropertyChanged(() => this.CanDownload);
                RaisePropertyChanged(() => this.CanUpload);
            }
        }
        /// <summary>
        /// This is true only for a download task that is idle and below 100%: a download at 40%
        /// with nothing running can start.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                if (TaskType != TaskType.Download)
                    return false;
                if (IsExecuting)
                    return false;
                if (this.ProgressPercentage == 100)
                    return false;
                return true;
            }
        }

        public bool CanUpload
        {
            get
            {
                if (TaskType != TaskType.Upload)
                    return false;
                if (IsExecuting)
                    return false;
                if (this.ProgressPercentage == 100)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// The stored integer is cast directly, so a value with no matching TaskType member passes
        /// through unchanged and fails both Can checks.
        /// </summary>
        public TaskType TaskType { get { return (TaskType)task.TaskType; } }
        private int progressPercentage = 0;
        public int ProgressPercentage
        {
            get { return progressPercentage; }
            set
            {
                progressPercentage = value;
                RaisePropertyChanged(() => ProgressPercentage);
                RaisePropertyChanged(() => CanDownload);
                RaisePropertyChanged(() => CanUpload);
                // Completed is raised here too, since it is derived only from this value.
                RaisePropertyChanged(() => Completed);
            }
        }
        /// <summary>
        /// Only exactly 100 counts as complete, the same test the Can flags use to block a finished
        /// task.
        /// </summary>
        public bool Completed { get { return this.ProgressPercentage == 100; } }
    }
}
