/*
 * Models one node of a project file tree and tracks whether each file is included in context.
 * Setting IsIncludedInContext on a directory pushes the value down to its children through the
 * generated change hook, and each node whose value changes raises ContextInclusionChanged.
 * WireContextListeners must run after Children is filled so that every node reports to the same
 * handler.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models
{
    public partial class ProjectFileItem : ObservableObject
    {
		public string Name { get; set; } = string.Empty;
		public string FullPath { get; set; } = string.Empty;
		public string RelativePath { get; set; } = string.Empty;
		public bool IsDirectory { get; set; }

		[ObservableProperty]
		private bool _isExpanded;

		public List<ProjectFileItem> Children { get; set; } = new();

		[ObservableProperty]
		private bool _isIncludedInContext;

		public event EventHandler<bool> ContextInclusionChanged;

		public void WireContextListeners(EventHandler<bool> handler)
		{
			ContextInclusionChanged += handler;
			foreach (var child in Children)
				child.WireContextListeners(handler);
		}

		public void CollectIncludedFiles(List<ProjectFileItem> output)
		{
			if (!IsDirectory && IsIncludedInContext)
				output.Add(this);
			foreach (var child in Children)
				child.CollectIncludedFiles(output);
		}

		public void SetContextInclusionRecursive(bool included)
		{
			IsIncludedInContext = included;
			foreach (var child in Children)
				child.SetContextInclusionRecursive(included);
		}

		/// <summary>
		/// Runs only when the value actually changes. A child that already holds the value
		/// therefore stops the cascade at that branch and raises no event.
		/// </summary>
		partial void OnIsIncludedInContextChanged(bool value)
		{
			if (IsDirectory)
			{
				foreach (var child in Children)
					child.IsIncludedInContext = value;
			}
			ContextInclusionChanged?.Invoke(this, value);
		}
	}
}
