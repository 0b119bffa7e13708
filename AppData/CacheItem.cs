using System;
using System.Collections.Generic;
using System.IO;


namespace App.Data
{
	public sealed class CacheItem
	{
		private ICacheEntry source;
		private string key;
		private string fileName;
		private string sourcePath;
		private long version;
		private DateTime lastModified;
		private List<CacheDependency> dependents = new List<CacheDependency>();
		private List<string> relatedKeys = new List<string>();
		internal CacheItem(string sourcePath, ICacheEntry source)
		{
			this.source = source;
			// SourcePath is set before Key, and each setter rebuilds FileName, which stays null
			// until both are non-null.
			this.SourcePath = sourcePath;
			if (source != null)
			{
				this.version = source.GetVersion();
				this.lastModified = source.GetTimestamp();
				this.Key = source.GetKey();
				this.relatedKeys.AddRange(source.GetRelatedKeys());
			}
			else
			{
				this.version = 0;
				// Without a source there is no key, so FileName stays null.
				this.lastModified = DateTime.Now;
				this.Key = null;
			}
		}
		
		private static char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
		internal ICacheEntry Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
			}
		}
		
		public long? SourceId
		{
			get
			{
				if (this.source != null)
				{
					return this.source.GetId();
				}
				else
				{
					return null;
				}
			}
		}
		
		public string Key
		{
			get
			{
				return this.key;
			}
			private set
			{
				this.key = value;
				this.UpdateFileName();
			}
		}
		
		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}
		
		public IList<CacheDependency> Dependents
		{
			get
			{
				// The read-only wrapper still reflects later additions and removals.
				return this.dependents.AsReadOnly();
			}
		}
		
		internal void AddDependent(CacheDependency dependency)
		{
			if (dependency != null && this.dependents.Contains(dependency) == false)
			{
				// The dependency is added before AttachItem runs, so a call back into AddDependent
				// from there finds it present and returns.
				this.dependents.Add(dependency);
				dependency.AttachItem(this);
			}
		}
		
		internal void RemoveDependent(CacheDependency dependency)
		{
			if (dependency != null && this.dependents.Contains(dependency))
			{
				dependency.DetachItem(this);
				this.dependents.Remove(dependency);
			}
		}
		
		internal void ClearDependents()
		{
			// Unlike RemoveDependent, this does not call DetachItem on the dependencies.
			this.dependents.Clear();
		}
		
		public IList<string> RelatedKeys
		{
			get
			{
				return this.relatedKeys.AsReadOnly();
			}
		}
		
		public string SourcePath
		{
			get
			{
				return this.sourcePath;
			}
			internal set
			{
				this.sourcePath = value;
				this.UpdateFileName();
			}
		}
		
		public long Version
		{
			get
			{
				return this.version;
			}
			set
			{
				if (this.version != value)
				{
					this.version = value;
				}
			}
		}
		
		public DateTime LastModified
		{
			get
			{
				return this.lastModified;
			}
		}
		
		private void UpdateFileName()
		{
			if (this.key == null || this.sourcePath == null)
			{
				this.fileName = null;
				return;
			}
			// Example: key "a/b-7" and source path "x/y.jpg" give "a_b-7.jpg" on Windows. A source
			// path without an extension adds nothing.
			string name = this.key;
			for (int i = 0; i < InvalidFileNameChars.Length; i++)
			{
				name = name.Replace(InvalidFileNameChars[i], '_');
			}
			this.fileName = name + Path.GetExtension(this.sourcePath);
		}
	}
}
