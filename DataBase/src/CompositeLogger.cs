using System;
using System.Collections;
using System.IO;

namespace Logging
{
    /// <summary>
    /// The kinds of text a logger writes
    /// </summary>
    public enum LogBucket
    {
        /// <summary>
        /// SQL statements
        /// </summary>
        Sql
    }

    /// <summary>
    /// A logger that hands each logged text on to its child loggers, one child of a kind
    /// </summary>
    public class CompositeLogger
    {
        private SortedList slChildren = new SortedList();

        /// <summary>
        /// Creates an empty logger
        /// </summary>
        /// <param name="Name">The name of the log</param>
        /// <param name="Settings">Settings for the children that send messages; the file child
        /// uses none of them</param>
        public CompositeLogger(string Name, SortedList Settings)
        {
        }

        /// <summary>
        /// Adds a child logger, replacing any previous child of the same kind
        /// </summary>
        /// <param name="Type">The kind of child; "File" appends to a file</param>
        /// <param name="Path">The path of the file</param>
        /// <param name="Bucket">The kind of text the child writes</param>
        public void AddChild(string Type, string Path, LogBucket Bucket)
        {
            if (Type.ToLower() != "file")
            {
                throw new ArgumentException("Unknown logger type [" + Type + "]", "Type");
            }
            slChildren[Type.ToLower()] = new FileLogger(Path, Bucket);
        }

        /// <summary>
        /// Gets the number of child loggers
        /// </summary>
        public int LoggerCount
        {
            get
            {
                return slChildren.Count;
            }
        }

        /// <summary>
        /// Hands the text to every child that writes its kind
        /// </summary>
        /// <param name="Text">The text to log</param>
        /// <param name="Bucket">The kind of text</param>
        public void Log(string Text, LogBucket Bucket)
        {
            foreach (FileLogger child in slChildren.Values)
            {
                if (child.Bucket == Bucket)
                {
                    File.AppendAllText(child.Path, Text + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// A child that appends each text to a file, a line each
        /// </summary>
        private class FileLogger
        {
            internal string Path;
            internal LogBucket Bucket;

            internal FileLogger(string Path, LogBucket Bucket)
            {
                this.Path = Path;
                this.Bucket = Bucket;
            }
        }
    }
}
