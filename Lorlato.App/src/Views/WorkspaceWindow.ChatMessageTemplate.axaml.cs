using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Lorlato.App.Controls;
using Lorlato.Core.Models;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private partial class ItemTemplates
    {
        /// <summary>
        /// Builds the template for one conversation entry. Both the user bubble and the assistant
        /// block are always created; IsUser decides which one is visible, so one template serves
        /// every message and switching kinds needs no rebuild.
        /// </summary>
        public static object BuildChatMessage(IServiceProvider serviceProvider)
        {
            var root = new Panel { Margin = new Thickness(0, 0, 0, 14) };

            // User prompt bubble
            var userBubble = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                MaxWidth = 650,
                Margin = new Thickness(60, 0, 0, 0),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14, 14, 2, 14),
                Padding = new Thickness(14, 10, 14, 10)
            };
            root.Children.Add(userBubble);
            userBubble.Bind(Visual.IsVisibleProperty, new Binding("IsUser"));
            BindResource(userBubble, Border.BackgroundProperty, "LorlatoSurface2");
            BindResource(userBubble, Border.BorderBrushProperty, "LorlatoCyan");

            var userStack = new StackPanel { Spacing = 4 };
            userBubble.Child = userStack;

            var userText = new TextBlock { TextWrapping = TextWrapping.Wrap, LineHeight = 20 };
            userStack.Children.Add(userText);
            userText.Bind(TextBlock.TextProperty, new Binding("Content"));
            BindResource(userText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            userText.Bind(TextBlock.FontSizeProperty, WindowBinding("ChatFontSize"));

            var userFooter = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            userStack.Children.Add(userFooter);

            var userTime = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(userTime, 0);
            userFooter.Children.Add(userTime);
            // HH:mm gives a 24-hour time with no date, e.g. 14:05, so entries from different days
            // read the same.
            userTime.Bind(TextBlock.TextProperty, new Binding("Timestamp") { StringFormat = "{0:HH:mm}" });
            BindResource(userTime, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            BindResource(userTime, TextBlock.FontSizeProperty, "LorlatoFontSize10");

            var copyPromptButton = CreateCopyButton("Copy this prompt");
            Grid.SetColumn(copyPromptButton, 1);
            userFooter.Children.Add(copyPromptButton);

            // Assistant answer
            var assistantBorder = new Border { Margin = new Thickness(0, 0, 40, 0) };
            root.Children.Add(assistantBorder);
            // The leading "!" negates IsUser, so exactly one of the two branches is visible for a
            // given message.
            assistantBorder.Bind(Visual.IsVisibleProperty, new Binding("!IsUser"));

            var assistantGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("36,*") };
            assistantBorder.Child = assistantGrid;

            var avatar = new Border
            {
                Width = 30,
                Height = 30,
                CornerRadius = new CornerRadius(15),
                VerticalAlignment = VerticalAlignment.Top,
                BorderThickness = new Thickness(1)
            };
            Grid.SetColumn(avatar, 0);
            assistantGrid.Children.Add(avatar);
            BindResource(avatar, Border.BackgroundProperty, "LorlatoSurface2");
            BindResource(avatar, Border.BorderBrushProperty, "LorlatoCyan");

            var avatarText = new TextBlock
            {
                Text = "",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            avatar.Child = avatarText;
            BindResource(avatarText, TextBlock.ForegroundProperty, "LorlatoCyan");
            BindResource(avatarText, TextBlock.FontSizeProperty, "LorlatoFontSize13");

            var body = new StackPanel { Margin = new Thickness(10, 0, 0, 0), Spacing = 6 };
            Grid.SetColumn(body, 1);
            assistantGrid.Children.Add(body);

            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            body.Children.Add(header);

            var assistantName = new TextBlock { Text = "Lorlato AI", FontWeight = FontWeight.SemiBold };
            header.Children.Add(assistantName);
            BindResource(assistantName, TextBlock.ForegroundProperty, "LorlatoCyan");
            BindResource(assistantName, TextBlock.FontSizeProperty, "LorlatoFontSize12");

            var assistantTime = new TextBlock();
            header.Children.Add(assistantTime);
            assistantTime.Bind(TextBlock.TextProperty, new Binding("Timestamp") { StringFormat = "{0:HH:mm}" });
            BindResource(assistantTime, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            BindResource(assistantTime, TextBlock.FontSizeProperty, "LorlatoFontSize11");

            var modelText = new TextBlock();
            header.Children.Add(modelText);
            // FallbackValue keeps the text empty when Model cannot be resolved; visibility below
            // also hides it for null or empty Model, so no lone "· " separator appears.
            modelText.Bind(TextBlock.TextProperty, new Binding("Model") { StringFormat = "· {0}", FallbackValue = "" });
            BindResource(modelText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            BindResource(modelText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            modelText.Bind(Visual.IsVisibleProperty, new Binding("Model") { Converter = StringConverters.IsNotNullOrEmpty });
            // The provider is only shown on hover, keeping the header to one short line.
            modelText.Bind(ToolTip.TipProperty, new Binding("Provider"));

            var copyAnswerButton = CreateCopyButton("Copy this answer");
            header.Children.Add(copyAnswerButton);

            var thinking = new ThinkingBlockControl();
            body.Children.Add(thinking);
            // An empty Binding passes the whole message down as the control's DataContext, so it
            // can read the thinking fields itself.
            thinking.Bind(StyledElement.DataContextProperty, new Binding());
            // Hidden for both null and empty ThinkingContent, so an answer without reasoning
            // leaves no empty block.
            thinking.Bind(Visual.IsVisibleProperty, new Binding("ThinkingContent") { Converter = StringConverters.IsNotNullOrEmpty });

            var segments = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<ChatSegment>((_, _) => BuildChatItemContent())
            };
            body.Children.Add(segments);
            segments.Bind(ItemsControl.ItemsSourceProperty, new Binding("Segments"));

            // Task checklist
            var tasksBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 4, 0, 0),
                MaxWidth = 620,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            body.Children.Add(tasksBorder);
            // The checklist is shown only through HasTasks, not by checking Tasks, so the message
            // decides when an empty or finished list should disappear.
            tasksBorder.Bind(Visual.IsVisibleProperty, new Binding("HasTasks"));
            BindResource(tasksBorder, Border.BackgroundProperty, "LorlatoSurface0");
            BindResource(tasksBorder, Border.BorderBrushProperty, "LorlatoBorder");

            var tasksStack = new StackPanel { Spacing = 6 };
            tasksBorder.Child = tasksStack;

            var tasksHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            tasksStack.Children.Add(tasksHeader);

            var tasksTitle = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            Grid.SetColumn(tasksTitle, 0);
            tasksHeader.Children.Add(tasksTitle);

            var tasksIcon = new Avalonia.Controls.Shapes.Path
            {
                Width = 12,
                Height = 12,
                Stretch = Stretch.Uniform,
                StrokeThickness = 1.6,
                VerticalAlignment = VerticalAlignment.Center,
                Data = Geometry.Parse("M9 11l3 3L22 4 M21 12v7a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h11")
            };
            tasksTitle.Children.Add(tasksIcon);
            BindResource(tasksIcon, Shape.StrokeProperty, "LorlatoCyan");

            var tasksLabel = new TextBlock
            {
                Text = "TASKS",
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            tasksTitle.Children.Add(tasksLabel);
            BindResource(tasksLabel, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(tasksLabel, TextBlock.ForegroundProperty, "LorlatoCyan");

            var taskProgress = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(taskProgress, 1);
            tasksHeader.Children.Add(taskProgress);
            // Progress text comes ready-made from the message, so the count format lives outside
            // this template.
            taskProgress.Bind(TextBlock.TextProperty, new Binding("TaskProgressText"));
            BindResource(taskProgress, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(taskProgress, TextBlock.ForegroundProperty, "LorlatoTextMuted");

            var tasks = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<ChatTaskItem>((_, _) => BuildActivityRow())
            };
            tasksStack.Children.Add(tasks);
            tasks.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tasks"));

            var diffChunks = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<UnifiedDiffChunk>((_, _) => BuildDiffView())
            };
            body.Children.Add(diffChunks);
            diffChunks.Bind(ItemsControl.ItemsSourceProperty, new Binding("DiffChunks"));

            // Agent question
            var questionBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 10, 12, 10),
                MaxWidth = 620,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            body.Children.Add(questionBorder);
            // The whole question panel depends only on Question being non-null; its child bindings
            // use paths under Question and would show nothing without it.
            questionBorder.Bind(Visual.IsVisibleProperty, new Binding("Question") { Converter = ObjectConverters.IsNotNull });
            BindResource(questionBorder, Border.BackgroundProperty, "LorlatoSurface1");
            BindResource(questionBorder, Border.BorderBrushProperty, "LorlatoCyan");

            var questionStack = new StackPanel { Spacing = 8 };
            questionBorder.Child = questionStack;

            var questionHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            questionStack.Children.Add(questionHeader);

            var questionIcon = new TextBlock { Text = "", VerticalAlignment = VerticalAlignment.Center };
            questionHeader.Children.Add(questionIcon);
            BindResource(questionIcon, TextBlock.FontSizeProperty, "LorlatoFontSize12");

            var questionLabel = new TextBlock
            {
                Text = "Lorlato Agent asks",
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            questionHeader.Children.Add(questionLabel);
            BindResource(questionLabel, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(questionLabel, TextBlock.ForegroundProperty, "LorlatoCyan");

            var questionText = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold };
            questionStack.Children.Add(questionText);
            questionText.Bind(TextBlock.TextProperty, new Binding("Question.Question"));
            BindResource(questionText, TextBlock.FontSizeProperty, "LorlatoFontSize12");
            BindResource(questionText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

            var answerStack = new StackPanel { Spacing = 6 };
            questionStack.Children.Add(answerStack);
            // Answer inputs and the status line are bound to opposite values of QuestionDismissed,
            // so once the question is answered or skipped the inputs vanish and the status text
            // takes their place.
            answerStack.Bind(Visual.IsVisibleProperty, new Binding("!QuestionDismissed"));

            var options = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<AgentQuestionOption>((_, _) => BuildQuestionOption()),
                ItemsPanel = new FuncTemplate<Panel?>(BuildQuestionOptionsPanel)
            };
            answerStack.Children.Add(options);
            options.Bind(ItemsControl.ItemsSourceProperty, new Binding("Question.Options"));

            var answerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                Margin = new Thickness(0, 2, 0, 0)
            };
            answerStack.Children.Add(answerGrid);

            var answerBox = new TextBox
            {
                PlaceholderText = "Enter your answer…",
                Padding = new Thickness(8, 5, 8, 5),
                CornerRadius = new CornerRadius(4)
            };
            Grid.SetColumn(answerBox, 0);
            answerGrid.Children.Add(answerBox);
            // TwoWay pushes typed text back into the message, where the submit command can read it
            // along with the message passed as parameter.
            answerBox.Bind(TextBox.TextProperty, new Binding("QuestionAnswerText") { Mode = BindingMode.TwoWay });
            BindResource(answerBox, TemplatedControl.BackgroundProperty, "LorlatoBgInput");
            BindResource(answerBox, TemplatedControl.BorderBrushProperty, "LorlatoBorder");
            BindResource(answerBox, TemplatedControl.FontSizeProperty, "LorlatoFontSize11");

            var sendButton = new Button
            {
                Content = "Send",
                FontWeight = FontWeight.Bold,
                Padding = new Thickness(12, 5, 12, 5),
                CornerRadius = new CornerRadius(4),
                Margin = new Thickness(6, 0, 0, 0)
            };
            Grid.SetColumn(sendButton, 1);
            answerGrid.Children.Add(sendButton);
            BindResource(sendButton, TemplatedControl.BackgroundProperty, "LorlatoCyan");
            BindResource(sendButton, TemplatedControl.ForegroundProperty, "LorlatoOnAccent");
            BindResource(sendButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
            sendButton.Bind(Button.CommandProperty, WindowBinding("SubmitQuestionTextCommand"));
            // Send and Skip both pass the whole message, so the window commands know which entry's
            // question they act on when several are shown.
            sendButton.Bind(Button.CommandParameterProperty, new Binding());

            var skipButton = new Button
            {
                Content = "Skip",
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12, 5, 12, 5),
                CornerRadius = new CornerRadius(4),
                Margin = new Thickness(6, 0, 0, 0)
            };
            Grid.SetColumn(skipButton, 2);
            answerGrid.Children.Add(skipButton);
            BindResource(skipButton, TemplatedControl.ForegroundProperty, "LorlatoTextSecondary");
            BindResource(skipButton, TemplatedControl.BorderBrushProperty, "LorlatoBorder");
            BindResource(skipButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
            skipButton.Bind(Button.CommandProperty, WindowBinding("SkipQuestionCommand"));
            skipButton.Bind(Button.CommandParameterProperty, new Binding());

            var questionStatus = new TextBlock();
            questionStack.Children.Add(questionStatus);
            questionStatus.Bind(TextBlock.TextProperty, new Binding("QuestionStatusText"));
            questionStatus.Bind(Visual.IsVisibleProperty, new Binding("QuestionDismissed"));
            BindResource(questionStatus, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(questionStatus, TextBlock.ForegroundProperty, "LorlatoTextMuted");

            // Remote approval request
            var approvalBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 10, 12, 10),
                MaxWidth = 620,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            body.Children.Add(approvalBorder);
            // Visibility rests on HasPendingRemoteApproval rather than a null check on
            // PendingRemoteApproval, so the message controls when the request counts as pending.
            approvalBorder.Bind(Visual.IsVisibleProperty, new Binding("HasPendingRemoteApproval"));
            BindResource(approvalBorder, Border.BackgroundProperty, "LorlatoSurface1");
            BindResource(approvalBorder, Border.BorderBrushProperty, "LorlatoNeonOrange");

            var approvalStack = new StackPanel { Spacing = 8 };
            approvalBorder.Child = approvalStack;

            var approvalHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            approvalStack.Children.Add(approvalHeader);

            var approvalIcon = new TextBlock { Text = "", VerticalAlignment = VerticalAlignment.Center };
            approvalHeader.Children.Add(approvalIcon);
            BindResource(approvalIcon, TextBlock.FontSizeProperty, "LorlatoFontSize12");

            var approvalLabel = new TextBlock
            {
                Text = "Approval needed (remote session)",
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            approvalHeader.Children.Add(approvalLabel);
            BindResource(approvalLabel, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(approvalLabel, TextBlock.ForegroundProperty, "LorlatoNeonOrange");

            var approvalDescription = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold };
            approvalStack.Children.Add(approvalDescription);
            approvalDescription.Bind(TextBlock.TextProperty, new Binding("PendingRemoteApproval.Description"));
            BindResource(approvalDescription, TextBlock.FontSizeProperty, "LorlatoFontSize12");
            BindResource(approvalDescription, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

            var commandBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 6, 8, 6)
            };
            approvalStack.Children.Add(commandBorder);
            // The tool name and command box show only when the request has a summary; requests
            // without one keep just the description and buttons.
            commandBorder.Bind(Visual.IsVisibleProperty, new Binding("PendingRemoteApproval.HasCommandSummary"));
            BindResource(commandBorder, Border.BackgroundProperty, "LorlatoBgInput");
            BindResource(commandBorder, Border.BorderBrushProperty, "LorlatoBorder");

            var commandStack = new StackPanel { Spacing = 3 };
            commandBorder.Child = commandStack;

            var toolName = new TextBlock();
            commandStack.Children.Add(toolName);
            toolName.Bind(TextBlock.TextProperty, new Binding("PendingRemoteApproval.ToolName"));
            BindResource(toolName, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindResource(toolName, TextBlock.ForegroundProperty, "LorlatoTextMuted");

            var commandSummary = new TextBlock
            {
                FontFamily = new FontFamily("Cascadia Mono, Consolas, Courier New, monospace"),
                TextWrapping = TextWrapping.Wrap
            };
            commandStack.Children.Add(commandSummary);
            commandSummary.Bind(TextBlock.TextProperty, new Binding("PendingRemoteApproval.CommandSummary"));
            BindResource(commandSummary, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(commandSummary, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

            var approvalButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            approvalStack.Children.Add(approvalButtons);

            var approveButton = new Button
            {
                Content = "Approve and run",
                FontWeight = FontWeight.Bold,
                Padding = new Thickness(12, 5, 12, 5),
                CornerRadius = new CornerRadius(4)
            };
            approvalButtons.Children.Add(approveButton);
            BindResource(approveButton, TemplatedControl.BackgroundProperty, "LorlatoNeonOrange");
            // Uses the surface brush as text colour so the label contrasts with the orange fill.
            BindResource(approveButton, TemplatedControl.ForegroundProperty, "LorlatoSurface1");
            BindResource(approveButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
            // Approve and Refuse bind no CommandParameter, unlike the question buttons, so these
            // window commands get no message from this template.
            approveButton.Bind(Button.CommandProperty, WindowBinding("ApproveRemoteToolCallCommand"));

            var refuseButton = new Button
            {
                Content = "Refuse",
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12, 5, 12, 5),
                CornerRadius = new CornerRadius(4)
            };
            approvalButtons.Children.Add(refuseButton);
            BindResource(refuseButton, TemplatedControl.ForegroundProperty, "LorlatoTextSecondary");
            BindResource(refuseButton, TemplatedControl.BorderBrushProperty, "LorlatoBorder");
            BindResource(refuseButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
            refuseButton.Bind(Button.CommandProperty, WindowBinding("RejectRemoteToolCallCommand"));

            return root;
        }

        /// <summary>
        /// Builds the copy icon button used by both the prompt and the answer; it sends the whole
        /// message (its DataContext) to the window's copy command, so one command serves both kinds
        /// of entry.
        /// </summary>
        private static Button CreateCopyButton(string toolTip)
        {
            var button = new Button
            {
                Content = new PathIcon
                {
                    Data = Geometry.Parse("M4 4 h9 v9 h-9 z M7 7 h9 v9 h-9 z"),
                    Width = 12,
                    Height = 12
                }
            };
            // The composerIcon style class supplies the button's look from the window's styles.
            button.Classes.Add("composerIcon");
            ToolTip.SetTip(button, toolTip);
            button.Bind(Button.CommandProperty, WindowBinding("CopyChatMessageCommand"));
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.ProviderBalanceRow.axaml.cs, whose copy is built
        /// <summary>
        /// Resources are bound as observables instead of read once, so theme or font-size resource
        /// changes reach controls that already exist.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key) =>
            control.Bind(property, control.GetResourceObservable(key));
#endif

        /// <summary>
        /// Item templates are built outside the window's own DataContext, so window-level commands
        /// and settings are reached through the ancestor Window's DataContext rather than the
        /// message item. This only resolves once the control is attached under a Window; before
        /// that the binding has no source.
        /// </summary>
        private static Binding WindowBinding(string path) =>
            new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            };
    }
}
