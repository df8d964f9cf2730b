using Unity;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using Fentadex.ViewModels;

namespace Fentadex.Model
{
	/// <summary>
	///     Represents an item that is part of a survey question.
	/// </summary>
	public class SurveyQuestionChoice : BindableBase
	{
		private String id;
		private String text;
		private Int32 sortOrder;
		private Boolean isSelected;

		/// <summary>
		///     Gets or sets the unique identifier.
		/// </summary>
		public String Id
		{
			get { return this.id; }
			set { SetProperty(ref this.id, value); }
		}

		/// <summary>
		///     Gets or sets the text of the choice.
		/// </summary>
		public String Text
		{
			get { return this.text; }
			set { SetProperty(ref this.text, value); }
		}

		/// <summary>
		///     Gets or sets the sort order of the choice item.
		/// </summary>
		public Int32 SortOrder
		{
			get { return this.sortOrder; }
			set { SetProperty(ref this.sortOrder, value); }
		}

		/// <summary>
		///     Gets or sets an indication of whether the item is selected.
		/// </summary>
		public Boolean IsSelected
		{
			get { return this.isSelected; }
			set { SetProperty(ref this.isSelected, value); }
		}

		/// <summary>
		/// Orders choices by SortOrder only; equal values compare as equal.
		/// </summary>
		public class Comparer : IComparer<SurveyQuestionChoice>
		{
			public Int32 Compare(SurveyQuestionChoice x, SurveyQuestionChoice y)
			{
				return x.SortOrder.CompareTo(y.SortOrder);
			}
		}
	}

	/// <summary>
	///     Represents a survey question.
	/// </summary>
	public class SurveyQuestion : BindableBase, IMoveHandler
	{
		/// <summary>
		/// Created once in the constructor and excluded from JSON, so it is never serialized with
		/// the question.
		/// </summary>
		private readonly DelegateCommand<SurveyQuestionChoice> toggleSelectedItemCommand;
		
		private Boolean committed;
		private Boolean wasSeen;
		private String id;
		private SurveyQuestionType type;
		private String text;
		private Int32 sortOrder;
		private Double rangeValue;
		private String textValue;
		private ObservableSortedList<SurveyQuestionChoice> choices;

		/// <summary>
		///     Initializes a new instance of the <see cref="SurveyQuestion"/> class.
		/// </summary>
		public SurveyQuestion()
		{
			// -1 marks a range question as unanswered; IsValid treats any value within 0.0000001
			// of -1 as not answered.
			this.rangeValue = -1;
			// Choices stay kept in SortOrder order through the comparer; the 4 is passed to the
			// list as given.
			this.choices = new ObservableSortedList<SurveyQuestionChoice>(4, new SurveyQuestionChoice.Comparer());
			this.toggleSelectedItemCommand = new DelegateCommand<SurveyQuestionChoice>(this.ExecuteToggleSelectedItem);
		}

		/// <summary>
		///     Gets the toggle selected item command.
		/// </summary>
		[JsonIgnore]
		public DelegateCommand<SurveyQuestionChoice> ToggleSelectedItemCommand
		{
			get { return this.toggleSelectedItemCommand; }
		}

		/// <summary>
		///     Gets or sets an indication of whether the question was seen.
		/// </summary>
		public Boolean WasSeen
		{
			get { return this.wasSeen; }
			set { SetProperty(ref this.wasSeen, value); }
		}

		/// <summary>
		///     Gets or sets the committed state.
		/// </summary>
		public Boolean Committed
		{
			get { return this.committed; }
			set { SetProperty(ref this.committed, value); }
		}

		/// <summary>
		///     Gets or sets the unique identifier.
		/// </summary>
		public String Id
		{
			get { return this.id; }
			set { SetProperty(ref this.id, value); }
		}

		/// <summary>
		///     Gets or sets the type of the question.
		/// </summary>
		public SurveyQuestionType Type
		{
			get { return this.type; }
			set { SetProperty(ref this.type, value); }
		}

		/// <summary>
		///     Gets or sets the text being presented for the question.
		/// </summary>
		public String Text
		{
			get { return this.text; }
			set { SetProperty(ref this.text, value); }
		}
		
		/// <summary>
		///     Gets or sets the sort order.
		/// </summary>
		public Int32 SortOrder
		{
			get { return this.sortOrder; }
			set { SetProperty(ref this.sortOrder, value); }
		}

		/// <summary>
		///     Gets or sets the value of the range selector.
		/// </summary>
		public Double RangeValue
		{
			get { return this.rangeValue; }
			set { SetProperty(ref this.rangeValue, value); }
		}

		/// <summary>
		///     Gets or sets the value of the textual entry.
		/// </summary>
		public String TextValue
		{
			get { return this.textValue; }
			set { SetProperty(ref this.textValue, value); }
		}
		
		/// <summary>
		///     Gets the collection of choices.
		/// </summary>
		public ObservableSortedList<SurveyQuestionChoice> Choices
		{
			get { return this.choices; }
		}

		/// <summary>
		/// A question counts as answered only after it has been seen. Range needs a value other
		/// than -1, Single and Multi need at least one selected choice, and Ordered and both text
		/// types pass as soon as they are seen, even with empty text. Any other type is never
		/// valid.
		/// </summary>
		public Boolean IsValid
		{
			get
			{
				if(!this.WasSeen)
				{
					return false;
				}

				if (this.Type == SurveyQuestionType.Range)
				{
					if (Math.Abs(-1 - this.RangeValue) > 0.0000001)
					{
						return true;
					}
				}
				else if (this.Type == SurveyQuestionType.Ordered)
				{
					return true;
				}
				else if (this.Type == SurveyQuestionType.Single || this.Type == SurveyQuestionType.Multi)
				{
					return this.Choices.Any(x => x.IsSelected);
				}
				else if (this.Type == SurveyQuestionType.Text || this.Type == SurveyQuestionType.AnalyzableText)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Lets the page re-query whether it can advance after an answer changes.
		/// </summary>
		public void HandleChange(TakeSurveyPageViewModel model)
		{
			model.GoNextCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Moves the choice at index source to destination, shifting the others by one to close the
		/// gap, then renumbers every choice 0..n-1 in current list order. Example: orders 0,1,2,3,
		/// moving 0 to 2 gives the others 0,1,1 and the mover 2, and the renumbering then makes
		/// them contiguous.
		/// </summary>
		public void HandleMove(Int32 source, Int32 destination)
		{
			// Captured before any SortOrder changes, because the sorted list may reorder while the
			// values are adjusted.
			SurveyQuestionChoice sourceItem = this.Choices[source];
			if (destination > source)
			{
				// ToArray snapshots the matches before they are changed, so the mutation does not
				// disturb the query.
				var above = this.Choices.Where(x => x != sourceItem && x.SortOrder <= destination).ToArray();
				foreach (SurveyQuestionChoice item in above)
				{
					item.SortOrder -= 1;
				}
			}

			if (destination < source)
			{
				var below = this.Choices.Where(x => x != sourceItem && x.SortOrder >= destination).ToArray();
				foreach(SurveyQuestionChoice item in below)
				{
					item.SortOrder += 1;
				}
			}

			sourceItem.SortOrder = destination;
			// The final pass removes any duplicate or missing orders left by the shifts, so
			// SortOrder always matches the list position.
			var all = this.Choices.ToArray();
			for (var i = 0; i < all.Length; i++)
			{
				all[i].SortOrder = i;
			}
		}

		/// <summary>
		/// Single-choice questions clear every other choice and always leave the tapped choice
		/// selected, so tapping again does not deselect it. Other types toggle the tapped choice on
		/// its own.
		/// </summary>
		private void ExecuteToggleSelectedItem(SurveyQuestionChoice choice)
		{
			if (this.Type == SurveyQuestionType.Single)
			{
				foreach (SurveyQuestionChoice item in this.Choices)
				{
					item.IsSelected = false;
				}

				choice.IsSelected = true;
			}
			else
			{
				choice.IsSelected = !choice.IsSelected;
			}
		}

		/// <summary>
		/// Orders questions by SortOrder only.
		/// </summary>
		public class Comparer : IComparer<SurveyQuestion>
		{
			public Int32 Compare(SurveyQuestion x, SurveyQuestion y)
			{
				return x.SortOrder.CompareTo(y.SortOrder);
			}
		}
	}
}
