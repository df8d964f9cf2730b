/*
 * Defines two text editors that keep their text in step. The main editor copies each new text
 * value into its Underlay, when one is attached. The underlay also carries a bindable collection
 * of user mentions. The main editor adds bindable properties for a photo command with its
 * parameter, and for the caret's rectangle and character index. All these properties bind one way,
 * from source to control.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Fentadex.ViewModels;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class ComposeNewsPostEditorUnderlay : Editor
    {
        /// <summary>
        /// One-way binding means changes in the bound collection reach the control, but nothing set
        /// on the control flows back to the source.
        /// </summary>
        public static readonly BindableProperty MentionsSourceProperty = BindableProperty.Create("MentionsSource", typeof(ObservableCollection<UserMention>), typeof(ComposeNewsPostEditorUnderlay), null, BindingMode.OneWay);

        public ComposeNewsPostEditorUnderlay()
        {
        }

        public ObservableCollection<UserMention> MentionsSource
        {
            get
            {
                return (ObservableCollection<UserMention>)GetValue(MentionsSourceProperty);
            }
            set
            {
                SetValue(MentionsSourceProperty, value);
            }
        }
    }

    public class ComposeNewsPostEditor : Editor
    {
        public static readonly BindableProperty PhotoCommandProperty = BindableProperty.Create("PhotoCommand", typeof(ICommand), typeof(ComposeNewsPostEditor), null, BindingMode.OneWay);

        public static readonly BindableProperty PhotoCommandParameterProperty = BindableProperty.Create("PhotoCommandParameter", typeof(object), typeof(ComposeNewsPostEditor), null, BindingMode.OneWay);

        /// <summary>
        /// The default is an empty Rectangle, so a caret rectangle that was never set reads as zero
        /// size at the origin.
        /// </summary>
        public static readonly BindableProperty CurrentCaretPositionProperty = BindableProperty.Create("CurrentCaretPosition", typeof(Xamarin.Forms.Rectangle), typeof(ComposeNewsPostEditor), new Xamarin.Forms.Rectangle(), BindingMode.OneWay);

        /// <summary>
        /// The default of -1 marks a caret index that has not been reported yet, since any real
        /// index is 0 or more.
        /// </summary>
        public static readonly BindableProperty CurrentCaretIndexProperty = BindableProperty.Create("CurrentCaretIndex", typeof(int), typeof(ComposeNewsPostEditor), -1, BindingMode.OneWay);

        public ComposeNewsPostEditor()
        {
            // Each text change is pushed into the underlay, so after typing "Hi" both editors hold
            // "Hi"; without an underlay the change is dropped.
            TextChanged += (sender, e) =>
            {
                if (Underlay != null)
                {
                    Underlay.Text = e.NewTextValue;
                }
            };
        }

        /// <summary>
        /// A plain property rather than a bindable one, so it is not part of data binding; it must
        /// be assigned in code before any text mirroring happens.
        /// </summary>
        public ComposeNewsPostEditorUnderlay Underlay { get; set; }

        public ICommand PhotoCommand
        {
            get
            {
                return (ICommand)GetValue(PhotoCommandProperty);
            }
            set
            {
                SetValue(PhotoCommandProperty, value);
            }
        }

        public object PhotoCommandParameter
        {
            get
            {
                return GetValue(PhotoCommandParameterProperty);
            }
            set
            {
                SetValue(PhotoCommandParameterProperty, value);
            }
        }

        public Xamarin.Forms.Rectangle CurrentCaretPosition
        {
            get
            {
                return (Xamarin.Forms.Rectangle)GetValue(CurrentCaretPositionProperty);
            }
            set
            {
                SetValue(CurrentCaretPositionProperty, value);
            }
        }

        public int CurrentCaretIndex
        {
            get
            {
                return (int)GetValue(CurrentCaretIndexProperty);
            }
            set
            {
                SetValue(CurrentCaretIndexProperty, value);
            }
        }
    }
}
