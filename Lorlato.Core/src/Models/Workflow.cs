using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models
{
    /// <summary>
    /// A user-defined procedure made of ORDERED steps.
    /// BuildDirective() turns them into a strict directive to be followed
    /// in order. Each step may optionally name a skill and/or a role.
    /// </summary>
    public partial class WorkflowDefinition : ObservableObject
    {
        /// <summary>
        /// 32 hex digits with no dashes, fixed when the object is created.
        /// </summary>
        public string Id
        {
            get; set;
        } = Guid.NewGuid().ToString("N");

        [ObservableProperty]
        private string _name = "New Workflow";

        [ObservableProperty]
        private string _description = string.Empty;

        public ObservableCollection<WorkflowStep> Steps
        {
            get; set;
        } = new ObservableCollection<WorkflowStep>();

        /// <summary>Ephemeral, unsaved UI state — never serialised.</summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        /// <summary>
        /// Backing field kept by hand so the JsonIgnore attribute sits on the property itself.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Unlike IsSelected, FilePath carries no JsonIgnore and is serialised with the workflow.
        /// </summary>
        [ObservableProperty]
        private string _filePath = string.Empty;

        /// <summary>
        /// Renders the steps as a STRICT ordered directive, in the form:
        ///   WORKFLOW '&lt;name&gt;' — follow these steps in order and do not skip any:
        ///   1. &lt;title&gt; (use: &lt;tool&gt;) [activate skill: &lt;skill&gt;] [run as: &lt;role&gt;] — &lt;directive&gt;
        /// </summary>
        public string BuildDirective()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"WORKFLOW '{Name}' — follow these steps in order and do not skip any:");

            // Numbering starts at 1 and follows the collection order, so reordering Steps
            // renumbers the directive.
            int i = 1;
            foreach (var step in Steps)
            {
                string toolPart = string.IsNullOrWhiteSpace(step.Tool) ? string.Empty : $" (use: {step.Tool})";
                string skillPart = string.IsNullOrWhiteSpace(step.LinkedSkill) ? string.Empty : $" [activate skill: {step.LinkedSkill}]";

                // Any role beginning with "Inherit", in any case, counts as unset and adds no role
                // part.
                bool rolePending = string.IsNullOrWhiteSpace(step.LinkedRole) ||
                    step.LinkedRole.StartsWith("Inherit", StringComparison.OrdinalIgnoreCase);

                string rolePart = rolePending ? string.Empty : $" [run as: {step.LinkedRole}]";
                // When Directive is blank the title is repeated after the dash, e.g. "1. Build —
                // Build".
                string text = string.IsNullOrWhiteSpace(step.Directive) ? step.Title : step.Directive;

                sb.AppendLine($"{i++}. {step.Title}{toolPart}{skillPart}{rolePart} — {text}");
            }

            // TrimEnd removes the trailing newline from the last AppendLine; with no steps only
            // the header line remains.
            return sb.ToString().TrimEnd();
        }
    }

    public partial class WorkflowStep : ObservableObject
    {
        [ObservableProperty]
        private string _title = "Step";

        [ObservableProperty]
        private string _tool = string.Empty;

        [ObservableProperty]
        private string _directive = string.Empty;

        /// <summary>Optional. When set, the step asks for this skill to be activated.</summary>
        [ObservableProperty]
        private string _linkedSkill = string.Empty;

        /// <summary>Optional. Empty or "Inherit from Auto Router" adds no role to the step.</summary>
        [ObservableProperty]
        private string _linkedRole = "Inherit from Auto Router";
    }
}
