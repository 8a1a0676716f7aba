/*
 * Describes installable widget packages read from manifests. Each WidgetPackage carries its
 * identity, its rendering targets for Avalonia, HTML and React, its declared WidgetPropertySchema
 * entries, and its install state. The IsInstalled and HasErrors flags drive the derived StatusText
 * and StatusColor, and errors take precedence over installation. PropertyCountText and DisplayText
 * build short labels for display.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models
{
    /// <summary>
    /// One declared widget property. Type defaults to "string", and AllowedValues starts as an
    /// empty list rather than null.
    /// </summary>
    public class WidgetPropertySchema
    {
        public string Name
        {
            get; set;
        } = string.Empty;

        public string Type
        {
            get; set;
        } = "string";

        public bool IsRequired
        {
            get; set;
        }

        public string DefaultValue
        {
            get; set;
        } = string.Empty;

        public string Description
        {
            get; set;
        } = string.Empty;

        public List<string> AllowedValues
        {
            get; set;
        } = new List<string>();

        /// <summary>
        /// Adds the type in parentheses unless Type is null, empty or whitespace. For example, Name
        /// "width" with Type "int" gives "width (int)", and a blank Type gives just "width".
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Type))
                    return $"{Name} ({Type})";

                return Name;
            }
        }
    }

    public partial class WidgetPackage : ObservableObject
    {
        /// <summary>
        /// Package identity; a manifest without one takes its widget Type.
        /// </summary>
        public string Id
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// What the package contributes, e.g. "widget"; free text from the manifest.
        /// </summary>
        public string WidgetKind
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// The .axwidget file the package was read from.
        /// </summary>
        public string BundlePath
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// Where the package's files were unpacked on install; empty until then.
        /// </summary>
        public string BundleDirectory
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// Unlike IsInstalled and HasErrors, a change here raises no StatusText or StatusColor
        /// notification.
        /// </summary>
        [ObservableProperty]
        private bool _isInstalling;

        public string Type
        {
            get; set;
        } = string.Empty;

        public string DisplayName
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// Category defaults to "Custom" and Version to "1.0.0" when the manifest leaves them
        /// unset.
        /// </summary>
        public string Category
        {
            get; set;
        } = "Custom";

        public string Description
        {
            get; set;
        } = string.Empty;

        public string Author
        {
            get; set;
        } = string.Empty;

        public string Version
        {
            get; set;
        } = "1.0.0";

        public List<WidgetPropertySchema> Properties
        {
            get; set;
        } = new List<WidgetPropertySchema>();

        public string AvaloniaControl
        {
            get; set;
        } = string.Empty;

        public string HtmlTag
        {
            get; set;
        } = string.Empty;

        public string ReactComponent
        {
            get; set;
        } = string.Empty;

        public bool CanContainChildren
        {
            get; set;
        }

        public string SourcePath
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// StatusText and StatusColor derive from IsInstalled, so they are re-notified when it
        /// changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StatusText))]
        [NotifyPropertyChangedFor(nameof(StatusColor))]
        private bool _isInstalled;

        /// <summary>
        /// Re-notifies the same status properties as IsInstalled. When both flags are true,
        /// HasErrors decides the status.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StatusText))]
        [NotifyPropertyChangedFor(nameof(StatusColor))]
        private bool _hasErrors;

        /// <summary>
        /// The count is computed on every read and raises no notification when Properties changes.
        /// Only exactly one property gets the singular form: 0 gives "0 properties" and 3 gives "3
        /// properties".
        /// </summary>
        public string PropertyCountText
        {
            get
            {
                if (Properties.Count == 1)
                    return "1 property";

                return $"{Properties.Count} properties";
            }
        }

        /// <summary>
        /// Errors are checked first, so a package that has errors and is installed shows "Invalid".
        /// With neither flag set, it shows "Valid".
        /// </summary>
        public string StatusText
        {
            get
            {
                if (HasErrors)
                    return "Invalid";

                if (IsInstalled)
                    return "Installed";

                return "Valid";
            }
        }

        /// <summary>
        /// Uses the same check order as StatusText, so each of the three states maps to its own
        /// colour string and stays in step with the text.
        /// </summary>
        public string StatusColor
        {
            get
            {
                if (HasErrors)
                    return "#F85149";

                if (IsInstalled)
                    return "#23D18B";

                return "#58A6FF";
            }
        }
    }
}
