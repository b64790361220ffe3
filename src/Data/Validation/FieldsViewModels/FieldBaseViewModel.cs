/*
 * Wraps one ValidationField for the validation UI. It derives selection styling, read-only, valid,
 * modified and error state from the field's ExtractionResult, and maps its training state to an
 * indicator colour and a translated tooltip. User edits reach the result through the Value setter
 * or through UpdateFieldValue, which rebuilds the result around one zone drawn on a page. The
 * training toggles change TrainingState and report through Parent.BaseParent. ValidateField runs
 * the formatter and up to two validation rules, refreshes every field and then asks the parent to
 * move on.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CyteNix.Data.Validation.FieldsViewModels;
using Microsoft.AspNetCore.Localization;
using MatBlazor;
using System;
using System.Linq;
using Telerik.Blazor;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    /// <summary>
    /// Abstract base for the field view models; concrete subclasses such as FieldCheckboxViewModel
    /// add control-specific value handling on top of the shared state kept here.
    /// </summary>
    public abstract class FieldBaseViewModel : IDisposable
    {
        /// <summary>
        /// Backing field for IsSelection; it is changed only through that property so that Class
        /// stays in step with it.
        /// </summary>
        private bool isSelection = false;
        /// <summary>
        /// Optional override for DisplayName; while it is null or empty, DisplayName falls back to
        /// the field's own name.
        /// </summary>
        private string displayName;
        protected internal bool DisableFieldChangedEvent { get; set; } = false;

        /// <summary>
        /// Creates a new instance of the FieldViewModel class
        /// </summary>
        /// <param name="field">The field for which the view model will be created</param>
        /// <param name="parent">The parent view model which holds all fields</param>
        public FieldBaseViewModel(ValidationField field, BaseFieldsViewModel parent)
        {
            this.Field = field;
            this.Parent = parent;
        }

        /// <summary>
        /// The field for which this view model is handling the user interface
        /// </summary>
        public ValidationField Field { get; set; }

        /// <summary>
        /// Gets or sets the parent view model
        /// </summary>
        public BaseFieldsViewModel Parent { get; set; }

        /// <summary>
        /// Gets or sets the tab index
        /// </summary>
        public int TabIndex { get; set; }

        /// <summary>
        /// Gets or sets whether this field is selected
        /// </summary>
        public bool IsSelection
        {
            get { return isSelection; }
            set
            {
                // Assigning IsSelection also overwrites Class. A value assigned to Class directly
                // lasts only until the next IsSelection assignment, which resets it to the
                // selected class or to an empty string.
                isSelection = value;
                if (isSelection)
                {
                    this.Class = "field-combobox-selected";
                }
                else
                {
                    this.Class = "";
                }
            }
        }

        /// <summary>
        /// Gets or sets the CSS class
        /// The default Class for the UI
        /// </summary>
        public virtual string Class { get; set; }

        /// <summary>
        /// Gets the name
        /// </summary>
        public string Name
        {
            // Uses a null-conditional, so this returns null once Field has been cleared, for
            // example by Dispose.
            get { return this.Field?.Name; }
        }

        /// <summary>
        /// Gets the display name
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // An empty string counts as unset here, so assigning "" restores the fallback to
                // Field.Name.
                if (!string.IsNullOrEmpty(this.displayName))
                {
                    return displayName;
                }
                return this.Field.Name;
            }
            set
            {
                this.displayName = value;
            }
        }

        /// <summary>
        /// Gets the border brush
        /// The default BorderBrush for the UI
        /// </summary>
        public virtual string BorderBrush
        {
            get
            {
                // Only a selected field gets an explicit brush; an unselected one returns null.
                if (this.IsSelection)
                {
                    return "rgba(90, 141, 237, 1)";
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the training indicator color
        /// </summary>
        public string TrainingIndicatorColor
        {
            get
            {
                // The checks run in a fixed order: an explicit training state wins over the zone
                // check. A field in state Trained whose first alternative has no line still gets
                // the trained colour, not the unlinked one.
                if (Field.ExtractionResult.TrainingState == TrainingStates.Trained)
                {
                    return "#39DA8A";
                }

                if (Field.ExtractionResult.TrainingState == TrainingStates.TrainingWillBeRemoved)
                {
                    return "#FF5B5C";
                }

                if (Field.ExtractionResult.TrainingState == TrainingStates.NeverExtract)
                {
                    return "#FDAC41";
                }

                if (Field.ExtractionResult.TrainingState == TrainingStates.TrainingWillBeExecuted)
                {
                    return "#5A8DEE";
                }

                // Reached only when no earlier state matched. The null-conditional covers both an
                // empty Alternatives list and a first alternative without a Line, and both get the
                // unlinked colour.
                if (Field.ExtractionResult.Alternatives.FirstOrDefault()?.Line == null)
                {
                    return "#B3C0CE4D";
                }

                // A linked field with no special training state gets the default colour.
                return "black";
            }
        }

        /// <summary>
        /// Gets the training indicator tooltip
        /// </summary>
        public string TrainingIndicatorToolTip
        {
            get
            {
                // Mirrors TrainingIndicatorColor check for check and in the same order, so the
                // tooltip always matches the colour. Any new training state needs a branch in both
                // properties, with the text looked up through GetTranslation by key.
                if (Field.ExtractionResult.TrainingState == TrainingStates.Trained)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWasTrained_ToolTip");
                }

                if (Field.ExtractionResult.TrainingState == TrainingStates.TrainingWillBeRemoved)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWillBeRemoved_ToolTip");
                }

                if (Field.ExtractionResult.TrainingState == TrainingStates.NeverExtract)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWillNeverBeExtracted_ToolTip");
                }

                if (Field.ExtractionResult.TrainingState == TrainingStates.TrainingWillBeExecuted)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWillBeTrained_ToolTip");
                }

                if (Field.ExtractionResult.Alternatives.FirstOrDefault()?.Line == null)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldHasNoLinkedZone_ToolTip");
                }

                return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldCanBeTrained_ToolTip");
            }
        }

        /// <summary>
        /// Gets if the training can be done for this field
        /// </summary>
        public bool IsTrainable
        {
            get
            {
                // Uses the same trainability rule that UpdateFieldValue applies before it
                // schedules training.
                ILocator locator = Field.ExtractionResult.ExtractionField.Locator;

                var trainableLocator = locator as ITrainable;

                // For a ComboLocator, the first combo item whose locator is ITrainable decides.
                // This replaces the plain cast above, so a combo with no trainable item yields
                // null and the property returns false.
                if (locator is ComboLocator comboLocator)
                {
                    trainableLocator = comboLocator.ComboItems.FirstOrDefault(p => p.Locator is ITrainable)?.Locator as ITrainable;
                }

                // All three conditions are needed: a trainable locator, training switched on for
                // that locator, and a field that is not read-only.
                if (trainableLocator != null && trainableLocator.TrainingActivated && !Field.IsReadOnly)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the border thickness
        /// The default thickness for the field rectangle
        /// </summary>
        public int BorderThickness
        {
            get
            {
                // An unselected field gets a thickness of 2 and a selected one 3, in step with the
                // brush from BorderBrush.
                if (!this.IsSelection)
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the field is in read only state
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                // A field whose result is marked as ignored is treated as read-only, even when the
                // field itself is editable.
                return this.Field.IsReadOnly || this.Field.ExtractionResult.IsValidationFieldIgnored;
            }
        }

        /// <summary>
        /// Gets or sets the field value
        /// </summary>
        public virtual string Value
        {
            get
            {
                // Joins every alternative's value with a pipe. Alternatives "A" and "B" read as
                // "A|B", and a single alternative reads as its plain value.
                return string.Join("|", this.Field.ExtractionResult.Alternatives.Select(p => p.Value));
            }
            set
            {
                // Null is ignored, and so is a value equal to the result's current Value. The
                // comparison is against ExtractionResult.Value, not against the joined string the
                // getter returns.
                if (value != null && !value.Equals(this.Field.ExtractionResult.Value))
                {
                    this.Field.ExtractionResult.Value = value;
                    // First() needs at least one alternative, because it throws on an empty list;
                    // only the first alternative's DisplayValue follows the edit.
                    this.Field.ExtractionResult.Alternatives.First().DisplayValue = value;

                    // Blank input unlinks the zone. The training indicator then shows the unlinked
                    // state, and UpdateTrainingIndicator will refuse to schedule training.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        this.Field.ExtractionResult.Alternatives.First().Line = null;
                    }

                    // Any real edit marks the field modified (a read-only field stores false) and
                    // resets TrainingState to None, dropping a pending training, removal or
                    // never-extract choice.
                    this.IsModified = true;
                    this.Field.ExtractionResult.TrainingState = TrainingStates.None;
                }
            }
        }

        /// <summary>
        /// Gets the error description
        /// </summary>
        public virtual string ErrDescription
        {
            get
            {
                // The stored error text is shown only for a field that is invalid, modified or
                // forced; a valid, untouched field shows an empty string.
                if (!this.IsValid || this.IsModified || this.IsForced)
                {
                    return this.Field.ExtractionResult.ErrDescription;
                }

                return "";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the field is valid
        /// </summary>
        public virtual bool IsValid
        {
            // An ignored or read-only field counts as valid whatever the rule result says, so
            // ValidateField skips it unless it is modified.
            get { return Field.ExtractionResult.IsValidationValid || Field.ExtractionResult.IsValidationFieldIgnored || Field.IsReadOnly; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether if the field was modified since last validation
        /// </summary>
        public virtual bool IsModified
        {
            get
            {
                // A read-only field never reports a modification, and the setter stores false for
                // it whatever value is passed.
                return this.Field.ExtractionResult.IsValidationModified && !this.Field.IsReadOnly;
            }
            set
            {
                this.Field.ExtractionResult.IsValidationModified = !this.Field.IsReadOnly && value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether if the field has been confirmed
        /// </summary>
        public virtual bool IsConfirmed
        {
            // A read-only field counts as confirmed without any validation pass.
            get { return Field.ExtractionResult.IsValidationConfirmed || Field.IsReadOnly; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the result is forced to be valid
        /// </summary>
        public virtual bool IsForced
        {
            get
            {
                return Field.ExtractionResult.IsValidationForced;
            }
            set
            {
                this.Field.ExtractionResult.IsValidationForced = value;
            }
        }

        /// <summary>
        /// Toggles the training indicator of the field
        /// </summary>
        internal void UpdateTrainingIndicator()
        {
            // Acts as a toggle. A pending training is cancelled back to None, and any other state
            // (None, Trained, TrainingWillBeRemoved or NeverExtract) becomes a pending training if
            // the field is linked, or None if it is not.
            if (this.Field.ExtractionResult.TrainingState == TrainingStates.TrainingWillBeExecuted)
            {
                this.Field.ExtractionResult.TrainingState = TrainingStates.None;
                Parent.BaseParent.SendMessage("Message_FieldNotEnabledForTraining", [this.Name]);
            }
            else
            {
                // The Any() check guards First(), so an empty alternatives list takes the unlinked
                // branch instead of throwing.
                if (this.Field.ExtractionResult.Alternatives.Any() && this.Field.ExtractionResult.Alternatives.First().Line != null)
                {
                    this.Field.ExtractionResult.TrainingState = TrainingStates.TrainingWillBeExecuted;
                    Parent.BaseParent.SendMessage("Message_FieldNowEnabledForTraining", [this.Name]);
                }
                else
                {
                    // no training possible, restore the field to an untrained value
                    this.Field.ExtractionResult.TrainingState = TrainingStates.None;
                    Parent.BaseParent.SendMessage("Message_FieldNotLinkedNoTraining", [this.Name]);
                }
            }
        }

        /// <summary>
        /// Updates the field line and OCR data
        /// </summary>
        /// <param name="value">The new value</param>
        /// <param name="x1">Left coordinate in pixel</param>
        /// <param name="y1">Top coordinate in pixel</param>
        /// <param name="width">The width in pixels</param>
        /// <param name="height">The height in pixels</param>
        /// <param name="pageIndex">The page index</param>
        /// <param name="mediaIndex">The media index</param>
        public virtual void UpdateFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, int mediaIndex)
        {
            if (Field != null)
            {
                // The field is marked modified before its alternatives are replaced, so the next
                // ValidateField call will revalidate it.
                this.IsModified = true;

                // Builds one OCR word from the given rectangle and text, wrapped in a single-word
                // line, which becomes the zone link that training needs.
                var word = new OcrWord
                {
                    PageIndex = pageIndex,
                    Height = height,
                    Left = x1,
                    Top = y1,
                    Text = value,
                    Width = width
                };

                var line = new OcrLine();

                line.Words.Add(word);

                var alt = new Alternative
                {
                    MediaIndex = mediaIndex,
                    Line = line,
                    Value = value,
                    IsValidationModified = true
                };

                // Runs while the result still holds its old alternatives, before the list is
                // cleared below.
                alt.InheritPropertiesFromResult(Field.ExtractionResult);

                // Every earlier alternative is discarded, so afterwards Value returns just this
                // one value with no pipe-separated list.
                Field.ExtractionResult.Alternatives.Clear();
                Field.ExtractionResult.Alternatives.Add(alt);

                ILocator locator = Field.ExtractionResult.ExtractionField.Locator;

                var trainableLocator = locator as ITrainable;

                if (locator is ComboLocator comboLocator)
                {
                    trainableLocator = comboLocator.ComboItems.FirstOrDefault(p => p.Locator is ITrainable)?.Locator as ITrainable;
                }

                // Training is scheduled only under the same rule IsTrainable uses. Otherwise
                // TrainingState keeps its previous value; unlike the Value setter, this method
                // does not reset it to None.
                if (trainableLocator != null && trainableLocator.TrainingActivated && !Field.IsReadOnly)
                {
                    this.Field.ExtractionResult.TrainingState = TrainingStates.TrainingWillBeExecuted;
                }

                // Redraws only the fields region so the new value and indicator appear.
                this.Parent.BaseParent.StateHasChanged(ViewRegions.Fields);
            }
        }

        /// <summary>
        /// Toggle between TrainingWillBeRemoved and None. Any other state, including a pending
        /// training, becomes TrainingWillBeRemoved.
        /// </summary>
        protected void Untrain()
        {
            if (Field.ExtractionResult.TrainingState == TrainingStates.TrainingWillBeRemoved)
            {
                this.Field.ExtractionResult.TrainingState = TrainingStates.None;
                Parent.BaseParent.SendMessage("Message_FieldNotRemovedFromTraining", [this.DisplayName]);
            }
            else
            {
                this.Field.ExtractionResult.TrainingState = TrainingStates.TrainingWillBeRemoved;
                Parent.BaseParent.SendMessage("Message_FieldRemovedForTraining", [this.DisplayName]);
            }
        }

        /// <summary>
        /// Toggle between NeverExtract and None. Any other state, including Trained, becomes
        /// NeverExtract.
        /// </summary>
        protected void PreventExtraction()
        {
            if (Field.ExtractionResult.TrainingState == TrainingStates.NeverExtract)
            {
                this.Field.ExtractionResult.TrainingState = TrainingStates.None;
                Parent.BaseParent.SendMessage("Message_FieldNotRemovedForExtraction", [this.DisplayName]);
            }
            else
            {
                this.Field.ExtractionResult.TrainingState = TrainingStates.NeverExtract;
                Parent.BaseParent.SendMessage("Message_FieldNeverUsedForExtraction", [this.Name]);
            }
        }

        /// <summary>
        /// Forces the other fields involved in the validation rule
        /// </summary>
        private void UpdateLinkedFieldsForced(bool isForced)
        {
            if (Field.ValidationRule is IValidationRuleMulti)
            {
                Parent.Fields.Where(p => p.Field?.ValidationRule == Field.ValidationRule || p.Field?.ValidationRule2 == Field.ValidationRule).ToList().ForEach(p => p.IsForced = true);
            }

            if (Field.ValidationRule2 is IValidationRuleMulti)
            {
                Parent.Fields.Where(p => p.Field?.ValidationRule == Field.ValidationRule2 || p.Field?.ValidationRule2 == Field.ValidationRule2).ToList().ForEach(p => p.IsForced = true);
            }
        }

        /// <summary>
        /// Validates the field
        /// </summary>
        internal virtual async void ValidateField(IDocumentProcess docProcess, bool moveToNextField = true)
        {
            // A valid, unmodified field does nothing at all, and in particular does not move to
            // the next field.
            if (this.IsModified || !this.IsValid)
            {
                try
                {
                    Console.WriteLine("validation field:" + this.Name);
                    // The modified flag is cleared before any rule runs. If a rule throws, the
                    // field stays unmodified, and the catch block marks its alternatives invalid
                    // instead.
                    this.IsModified = false;
                    var progress = new Progress<ProgressMessage>();

                    var parent = this.Parent;

                    // The field is confirmed before the rules run, so it stays confirmed even when
                    // a rule fails or throws.
                    this.Field.ExtractionResult.IsValidationConfirmed = true;
                    // A table field keeps its own value handling; every other field copies the
                    // joined Value string into the result, for example "A|B" for two alternatives.
                    if (this is not FieldTableFieldViewModel)
                    {
                        this.Field.ExtractionResult.Value = this.Value;
                    }

                    // A forced or ignored field skips the formatter and both rules. Its return
                    // leaves before the refresh-flag reset at the end of the method.
                    if (this.IsForced || this.Field.ExtractionResult.IsValidationFieldIgnored)
                    {
                        if (moveToNextField)
                        {
                            parent.MoveToNextField();
                        }

                        return;
                    }
                    else
                    {
                        // The formatter runs before any rule, so the rules see the formatted
                        // value.
                        if (this.Field.Formatter != null)
                        {
                            this.Field.Formatter.Execute(null, this.Field.ExtractionResult, 0, progress, default(System.Threading.CancellationToken),
                                                        CECommon.SrcApplications.Omnipage);
                        }

                        if (this.Field.ValidationRule != null)
                        {
                            IValidationRuleResult validationResult = null;

                            // A multi rule runs over all of the document's extraction results
                            // instead of this field alone. All fields are refreshed afterwards, as
                            // after every rule run here.
                            if (this.Field.ValidationRule is IValidationRuleMulti)
                            {
                                validationResult = ((IValidationRuleMulti)this.Field.ValidationRule).ExecuteMulti(parent.Document, parent.Document.ExtractionResults.Results, docProcess, 0, progress,
                                                                                            default(System.Threading.CancellationToken), parent.Settings, 0);
                                parent.RefreshAllFields();

                                // The lookup step needs two failed passes in a row on the same
                                // first alternative. The first failure remembers that alternative
                                // in the parent; a second failure with the same one executes the
                                // lookup rule and clears the marker. Picking a different
                                // alternative in between starts the count again.
                                if (!validationResult.IsValidAll && !this.Field.IsAlwaysValid)
                                {
                                    if (this.Field.ValidationRule is ValidationRuleLookup && this.Parent.LastValidatedAlternative == this.Field.ExtractionResult.Alternatives.FirstOrDefault())
                                    {
                                        this.Parent.ExecuteLookupValidationRule(this.Field.ValidationRule as ValidationRuleLookup);
                                        this.Parent.LastValidatedAlternative = null;
                                    }
                                    else
                                    {
                                        this.Parent.LastValidatedAlternative = this.Field.ExtractionResult.Alternatives.FirstOrDefault();
                                    }
                                }
                                else
                                {
                                    // The second rule is tried only after the first passes, or
                                    // when the field is marked always valid.
                                    if (this.Field.ValidationRule2 != null)
                                    {
                                        if (this.Field.ValidationRule2 is IValidationRuleMulti)
                                        { 
                                            validationResult = ((IValidationRuleMulti)this.Field.ValidationRule2).ExecuteMulti(parent.Document, parent.Document.ExtractionResults.Results, docProcess, 0, progress,
                                                default(System.Threading.CancellationToken), parent.Settings, 0);
                                            parent.RefreshAllFields();

                                            // Same two-step lookup handling as for the first rule,
                                            // applied to ValidationRule2.
                                            if (!validationResult.IsValidAll && !this.Field.IsAlwaysValid)
                                            {
                                                if (this.Field.ValidationRule2 is ValidationRuleLookup && this.Parent.LastValidatedAlternative == this.Field.ExtractionResult.Alternatives.FirstOrDefault())
                                                {
                                                    this.Parent.ExecuteLookupValidationRule(this.Field.ValidationRule2 as ValidationRuleLookup);
                                                    this.Parent.LastValidatedAlternative = null;
                                                }
                                                else
                                                {
                                                    this.Parent.LastValidatedAlternative = this.Field.ExtractionResult.Alternatives.FirstOrDefault();
                                                }
                                            }
                                            else
                                            {
                                                // The focus moves on only when both rules pass and
                                                // the caller asked for it.
                                                if (moveToNextField)
                                                {
                                                    parent.MoveToNextField();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A single-field second rule moves on when it passes;
                                            // a failure leaves the focus here and does not touch
                                            // LastValidatedAlternative.
                                            validationResult = this.Field.ValidationRule2.Execute(parent.Document, this.Field.ExtractionResult,
                                                                                                0, progress, default(System.Threading.CancellationToken), CECommon.SrcApplications.Omnipage, docProcess);
                                            parent.RefreshAllFields();

                                            if ((validationResult.IsValidAll || this.Field.IsAlwaysValid) && moveToNextField)
                                            {
                                                parent.MoveToNextField();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (moveToNextField)
                                        {
                                            parent.MoveToNextField();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the first rule is a single-field rule, a failure simply
                                // ends the method: the focus stays here and no lookup step runs
                                // for it.
                                validationResult = this.Field.ValidationRule.Execute(parent.Document,
                                                                                                this.Field.ExtractionResult, 0, progress, default(System.Threading.CancellationToken), CECommon.SrcApplications.Omnipage, docProcess);
                                parent.RefreshAllFields();

                                if (validationResult.IsValidAll || this.Field.IsAlwaysValid)
                                {
                                    // The handling of the second rule below repeats the branch
                                    // used after a passing multi rule.
                                    if (this.Field.ValidationRule2 != null)
                                    {
                                        if (this.Field.ValidationRule2 is IValidationRuleMulti)
                                        {
                                            validationResult = ((IValidationRuleMulti)this.Field.ValidationRule2).ExecuteMulti(parent.Document, parent.Document.ExtractionResults.Results, docProcess, 0, progress,
                                                default(System.Threading.CancellationToken), parent.Settings, 0);
                                            parent.RefreshAllFields();

                                            if (!validationResult.IsValidAll && !this.Field.IsAlwaysValid)
                                            {
                                                if (this.Field.ValidationRule2 is ValidationRuleLookup && this.Parent.LastValidatedAlternative == this.Field.ExtractionResult.Alternatives.FirstOrDefault())
                                                {
                                                    this.Parent.ExecuteLookupValidationRule(this.Field.ValidationRule2 as ValidationRuleLookup);
                                                    this.Parent.LastValidatedAlternative = null;
                                                }
                                                else
                                                {
                                                    this.Parent.LastValidatedAlternative = this.Field.ExtractionResult.Alternatives.FirstOrDefault();
                                                }
                                            }
                                            else
                                            {
                                                if (moveToNextField)
                                                {
                                                    parent.MoveToNextField();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            validationResult = this.Field.ValidationRule2.Execute(parent.Document, this.Field.ExtractionResult,
                                                                                                0, progress, default(System.Threading.CancellationToken), CECommon.SrcApplications.Omnipage, docProcess);
                                            parent.RefreshAllFields();

                                            if ((validationResult.IsValidAll || this.Field.IsAlwaysValid) && moveToNextField)
                                            {
                                                parent.MoveToNextField();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (moveToNextField)
                                        {
                                            parent.MoveToNextField();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no rule, the first alternative's rule result is reset to null.
                            // The move then depends only on the result's overall validation state.
                            this.Field.ExtractionResult.Alternatives.First().IsValidationRuleValid = null;

                            if (this.Field.ExtractionResult.IsValidationValid && moveToNextField)
                            {
                                parent.MoveToNextField();
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Any exception raised while formatting or validating is reported by display
                    // name. Every alternative is then marked as failing its rule, with the
                    // exception text stored as its error description.
                    this.Parent.BaseParent.SendError("Message_Error_FieldValidation", [this.DisplayName]);
                    foreach (var alt in this.Field.ExtractionResult.Alternatives)
                    {
                        alt.IsValidationRuleValid = false;
                        alt.ErrDescription = err.Message;
                    }
                }

                // Once the validation pass ends, including after an exception, any
                // refresh-required flags on the document's results are cleared together.
                if (this.Parent.Document != null)
                {
                    // The reset runs only if at least one result asks for a refresh, so an
                    // untouched document skips the loop over its results.
                    if (this.Parent.Document.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                    {
                        this.Parent.Document.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                    }
                }
            }
        }


        /// <summary>
        /// Disposes the instance
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern: the managed cleanup runs, and finalization is suppressed
            // for this instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the instance
        /// </summary>
        /// <param name="disposing">Specifies if managed and unmanaged resources should be disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Drops the references to the parent and the field. Name then returns null, while
                // members that read Field directly can no longer be used.
                this.Parent = null;
                this.Field = null;
            }

            this.isDisposed = true;
        }

        /// <summary>
        /// Set once by Dispose(bool) and never cleared, so later calls to Dispose return at once.
        /// </summary>
        private bool isDisposed = false;
    }
}
