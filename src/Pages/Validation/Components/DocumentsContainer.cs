/*
 * Draws the validation page's document panel as a hand-written Blazor render tree. Almost every
 * value and action comes from the ViewModel supplied by the base model. BuildRenderTree picks an
 * expanded layout or a collapsed layout from ViewModel.IsDocumentsMenuExpanded, then adds a
 * collapse bar whose button flips that flag. The expanded layout has a search box, a search-result
 * navigator, previous/next document buttons, a Telerik list of documents with a custom pager, and
 * per-item captions and action buttons. The collapsed layout shows only navigation and a narrow
 * icon list. Both layouts bind to the same ViewModel paging state, so switching between them keeps
 * the current page and selection.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using CECommon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Shared.StructureViewModels;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{   
    /// <summary>
    /// Renders the document list panel. ViewModel and SearchKeyDown are inherited from
    /// DocumentsContainerModel, and every handler here writes to or calls into that ViewModel
    /// rather than holding state of its own.
    /// </summary>
    public class DocumentsContainer : DocumentsContainerModel
    {
        /// <summary>
        /// CSS emitted as raw markup at the top of every render. It defines the classes the markup
        /// below relies on: docdivwidth rows, the relative docheader that the absolutely placed
        /// iconcontrast badge is positioned against, the fixed-height scrolling list content, and
        /// the hidden Telerik pager.
        /// </summary>
        private const string Styles = "<style>\r\n    .docdivwidth {\r\n        width: 100%;\r\n        display: flex;\r\n        margin: 0px;\r\n        padding: 16px;\r\n    }\r\n\r\n    .bgorange {\r\n        background-color: var(--color-orangesearchresult);\r\n    }\r\n\r\n    .docbtndelete {\r\n        margin-top: auto;\r\n        padding-left: 3px;\r\n        padding-right: 3px;\r\n        margin-right: -4px;\r\n    }\r\n\r\n    .docbtnrename {\r\n        margin-top: auto;\r\n        padding-left: 4px;\r\n        padding-right: 4px;        \r\n    }\r\n\r\n    .docbtnnote {\r\n        margin-top: auto;\r\n        padding-left: 4px;\r\n        padding-right: 4px;        \r\n        margin-left: auto;\r\n        margin-right: -4px;\r\n        color: #FFF;\r\n    }    \r\n\r\n    .btnorange {\r\n        color: var(--color-orangedark);\r\n    }   \r\n\r\n    .k-listview-pager\r\n    {\r\n        display: none;\r\n        height: 0px;\r\n    }\r\n\r\n    .spanindex \r\n    {\r\n        margin: 8px;\r\n    }\r\n\r\n    .docheader {\r\n        position: relative;\r\n    }\r\n\r\n        .docheader .iconcontrast {\r\n            position: absolute;\r\n            left: 8px;\r\n            top: 22px;\r\n        }\r\n\r\n        .docview .k-listview-content {\r\n            height: 100px;\r\n            overflow-y: auto;\r\n            overflow-x: clip;\r\n        }\r\n\r\n    /*    ::-webkit-scrollbar {\r\n    height: 12px;\r\n    width: 12px;\r\n    border: 1px solid red;\r\n    z-index: 10000;\r\n    background: #EBECF0;\r\n}*/\r\n::-webkit-scrollbar {\r\n}\r\n\r\n::-webkit-scrollbar-thumb {\r\n    background: #FFF;\r\n    -webkit-border-radius: 1ex;    \r\n    -webkit-box-shadow: 0px 1px 2px rgba(0, 0, 0, 1);\r\n}\r\n\r\n/*::-webkit-scrollbar-corner {\r\n    background: #000;\r\n}*/\r\n\r\n    /*We don't use the treeview selected item so don't highlight it*/\r\n    /*.k-treeview .k-in.k-state-selected {\r\n        background: transparent;\r\n    }*/\r\n    /*#listviewsmall .k-listview-pager {\r\n        display: none;\r\n    }*/\r\n</style>\r\n\r\n";

        /// <summary>
        /// Every visible caption and tooltip is looked up by key through this localizer, which
        /// draws on the ValidationBatch resources.
        /// </summary>
        [Inject]
        private IStringLocalizer<ValidationBatch> L { get; set; } = default!;

        /// <summary>
        /// Sequence numbers are hard-coded and must stay stable for Blazor's diffing. The expanded
        /// view uses 4–83 and 153–171, list items use 84–152, the collapsed view uses 172–197 and
        /// small items use 198–203. The collapse bar starts at 225 so it never collides with any
        /// branch.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "documentsView");
            // ?? binds tighter than ?:, so a null ViewModel counts as expanded and gets no
            // "collapsed" class.
            builder.AddAttribute(3, "class", ViewModel?.IsDocumentsMenuExpanded ?? true ? "" : "collapsed");
            // With no ViewModel, the panel div and the collapse bar are still emitted but stay
            // empty, because every branch below dereferences ViewModel.
            if (ViewModel != null)
            {
                if (ViewModel.IsDocumentsMenuExpanded)
                {
                    BuildExpandedView(builder);
                }
                else
                {
                    BuildCollapsedView(builder);
                }
            }
            builder.CloseElement();

            // The collapse bar is a sibling of documentsView, not a child, so it stays visible
            // when the panel shrinks to its collapsed width.
            builder.OpenElement(225, "div");
            builder.AddAttribute(226, "class", "collapsebar");
            if (ViewModel != null)
            {
                if (ViewModel.IsDocumentsMenuExpanded)
                {
                    builder.OpenElement(227, "button");
                    builder.AddAttribute(228, "class", "iconbutton iconblue");
                    builder.AddAttribute(229, "style", "margin:2px; padding: 0px; width:20px;");
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after the toggle, which swaps the branch chosen above.
                    builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ToggleDocumentsMenuCollapse()));
                    builder.AddAttribute(231, "title", L["Button_Documents_Collapse_ToolTip"].Value);
                    builder.AddMarkupContent(232, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowexpandleft\"></use></svg>");
                    builder.CloseElement();
                }
                else
                {
                    // Builds a rotated vertical label from the parts in order. For example, with
                    // DocumentIndexViewer 3 and DocumentCount 10, the text is PartA, "  -  ", 3, "
                    // ", PartB, "  ", 10.
                    builder.OpenElement(233, "span");
                    builder.AddAttribute(234, "class", "rotateleft");
                    builder.AddAttribute(235, "style", "margin: 2px; margin-top: 38vh; padding: 0px; width:20px;");
                    builder.AddContent(236, L["Documents_PartA"].Value);
                    builder.AddContent(237, "  -  ");
                    builder.AddContent(238, ViewModel.DocumentIndexViewer);
                    builder.AddContent(239, "  ");
                    builder.AddContent(240, L["Documents_PartB"].Value);
                    builder.AddContent(241, "  ");
                    builder.AddContent(242, ViewModel.DocumentCount);
                    builder.CloseElement();
                    builder.OpenElement(244, "button");
                    builder.AddAttribute(245, "class", "iconbutton iconblue");
                    builder.AddAttribute(246, "style", "margin: 2px; padding: 0px; width:20px;");
                    builder.AddAttribute(247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ToggleDocumentsMenuCollapse()));
                    builder.AddAttribute(248, "title", L["Button_Documents_Expand_ToolTip"].Value);
                    builder.AddMarkupContent(249, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowexpandright\"></use></svg>");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Emits the full-width panel from top to bottom: title, search row, optional search
        /// navigator, document prev/next row, the list of documents, and finally the page
        /// navigator. It assumes the caller has already checked that ViewModel is not null.
        /// </summary>
        private void BuildExpandedView(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "colheader-doc");
            builder.AddAttribute(6, "style", "width: 100%;");
            builder.AddContent(7, L["Documents_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "<div class=\"hl\"></div>");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "docdivwidth");
            builder.AddAttribute(11, "style", "align-content: stretch;");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "iconbutton icongrey");
            builder.AddAttribute(14, "title", L["Button_Search_Start_ToolTip"].Value);
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SearchDocument()));
            builder.AddMarkupContent(16, "<svg class=\"icon\"><use xlink:href=\"#icon-search\"></use></svg>");
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "style", "flex-grow: 1;");
            // Key presses inside the text box bubble up to this wrapper div, where SearchKeyDown
            // receives them.
            builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => SearchKeyDown(e)));
            builder.OpenComponent<TelerikTextBox>(21);
            builder.AddComponentParameter(22, "Placeholder", L["Search_Placeholder"].Value);
            builder.AddComponentParameter(23, "Class", "searchbox");
            // Value, ValueChanged and ValueExpression together are the expanded form of
            // @bind-Value. Each change the text box reports is written straight into
            // ViewModel.DocumentSearchText, and the expression identifies that property as the
            // bound field.
            builder.AddComponentParameter(24, "Value", ViewModel.DocumentSearchText);
            builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ViewModel.DocumentSearchText = value));
            builder.AddComponentParameter(26, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.DocumentSearchText));
            builder.CloseComponent();
            builder.CloseElement();
            // The clear button appears only when the search text has a non-whitespace character;
            // text of only spaces is treated like an empty box.
            if (!string.IsNullOrWhiteSpace(ViewModel.DocumentSearchText))
            {
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "class", "iconbutton icongrey");
                builder.AddAttribute(29, "title", L["Button_Search_Clear_ToolTip"].Value);
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ClearSearchDocument()));
                builder.AddMarkupContent(31, "<svg class=\"icon\"><use xlink:href=\"#icon-clear\"></use></svg>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The orange result navigator is shown only while the ViewModel reports an active
            // search result set.
            if (ViewModel.DocumentSearchVisibility)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "docdivwidth");
                builder.AddAttribute(34, "style", "justify-content:space-between; align-items:center; padding: 0px 16px 0px 16px; background-color: var(--color-orangesearchresult); margin: 2px;");
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "class", "iconbutton iconorange");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectPrevDocumentSearch()));
                builder.AddAttribute(38, "title", L["Button_Result_Previous_ToolTip"].Value);
                builder.AddMarkupContent(39, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowleft\"></use></svg><span style=\"color: var(--color-strong);font-size: 14px; margin-left: 8px;\"></span>");
                builder.CloseElement();
                builder.OpenElement(41, "span");
                // Shows the position within the search hits, for example "2 / 5" when
                // DocumentSearchIndexViewer is 2 and DocumentSearchCount is 5.
                builder.AddContent(42, ViewModel.DocumentSearchIndexViewer);
                builder.AddContent(43, " / ");
                builder.AddContent(44, ViewModel.DocumentSearchCount);
                builder.CloseElement();
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "class", "iconbutton iconorange");
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectNextDocumentSearch()));
                builder.AddAttribute(49, "title", L["Button_Result_Next_ToolTip"].Value);
                builder.AddMarkupContent(50, "<span style=\"color: var(--color-strong); font-size: 14px; margin-right: 8px;\"></span>");
                builder.AddMarkupContent(51, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.AddMarkupContent(52, "<div class=\"hl\"></div>");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "docdivwidth");
            builder.AddAttribute(55, "style", "justify-content:space-between; padding-left: 8px;");
            // Steps one document back in the whole list, independent of search results; the next
            // button steps forward.
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "class", "iconbutton iconblue spanindex");
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectPrevDocument()));
            builder.AddAttribute(59, "title", L["Button_Document_Previous_ToolTip"].Value);
            builder.AddMarkupContent(60, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg>");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "style", "color: var(--color-strong);font-size: 14px; margin-left: 8px;");
            builder.AddContent(63, L["Document_Previous"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "iconbutton iconblue");
            builder.AddAttribute(67, "style", "margin-left: -24px");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectNextDocument()));
            builder.AddAttribute(69, "title", L["Button_Document_Next_ToolTip"].Value);
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "style", "color: var(--color-strong); font-size: 14px; margin-right: 8px;");
            builder.AddContent(72, L["Document_Next"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(73, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // Pageable is false, so Telerik draws no pager of its own, yet PageSize and Page still
            // slice the data. The custom arrows at the bottom change
            // ViewModel.DocumentsPagerIndex, and PageChanged writes any page change the list
            // raises back into it.
            builder.OpenComponent<TelerikListView<TreeDocumentViewModel>>(74);
            builder.AddComponentParameter(75, "Data", ViewModel.Documents);
            builder.AddComponentParameter(76, "Class", "docview");
            builder.AddComponentParameter(77, "Width", "100%");
            builder.AddComponentParameter(78, "Height", "100%");
            builder.AddComponentParameter(79, "Pageable", false);
            builder.AddComponentParameter(80, "PageSize", ViewModel.DocumentsPerPage);
            builder.AddComponentParameter(81, "Page", ViewModel.DocumentsPagerIndex);
            builder.AddComponentParameter(82, "PageChanged", EventCallback.Factory.Create<int>(this, (int value) => ViewModel.DocumentsPagerIndex = value));
            // The cast turns the lambda into a RenderFragment<TreeDocumentViewModel>, so the list
            // calls BuildDocumentItem once per document with that document as context.
            builder.AddComponentParameter(83, "Template", (RenderFragment<TreeDocumentViewModel>)(context => itemBuilder => BuildDocumentItem(itemBuilder, context)));
            builder.CloseComponent();

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "docdivwidth");
            builder.AddAttribute(155, "style", "justify-content:space-between; align-items:center;");
            builder.OpenElement(156, "button");
            builder.AddAttribute(157, "class", "iconbutton iconblue");
            builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectPrevDocumentsPage()));
            builder.AddAttribute(159, "title", L["Button_Documents_Previous_Page_ToolTip"].Value);
            builder.AddMarkupContent(160, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();
            builder.OpenElement(162, "span");
            // Displays the page position, for example "1 / 4" with DocumentsPagerIndex 1 and
            // DocumentsPagerCount 4; the arrows on either side ask the ViewModel to move.
            builder.AddContent(163, ViewModel.DocumentsPagerIndex);
            builder.AddContent(164, " / ");
            builder.AddContent(165, ViewModel.DocumentsPagerCount);
            builder.CloseElement();
            builder.OpenElement(167, "button");
            builder.AddAttribute(168, "class", "iconbutton iconblue");
            builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectNextDocumentsPage()));
            builder.AddAttribute(170, "title", L["Button_Documents_Next_Page_ToolTip"].Value);
            builder.AddMarkupContent(171, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one document row: icons, three caption lines and, for the active document, a set
        /// of action buttons. Clicking anywhere in the row makes that document the current one.
        /// </summary>
        private void BuildDocumentItem(RenderTreeBuilder builder, TreeDocumentViewModel context)
        {
            builder.OpenElement(84, "div");
            // SelectedClass is prepended so the row's highlight class combines with docheader,
            // which the high-contrast badge needs for its positioning.
            builder.AddAttribute(85, "class", context.SelectedClass + " docheader");
            builder.AddAttribute(86, "style", " width:100%;");
            // The lambda captures this row's context, so each row selects its own document rather
            // than whichever item was rendered last.
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.CurrentDocumentViewer = context));
            if (context.IsSearchMatchVisibility)
            {
                // A vertical orange marker flags rows that match the current search.
                builder.AddMarkupContent(88, "<div class=\"vlorange\"></div>");
            }
            // The region gives BuildDocumentIcons its own sequence-number space, which lets it
            // reuse numbers 0–6 here and in BuildSmallDocumentItem without clashing with the
            // surrounding numbers.
            builder.OpenRegion(89);
            BuildDocumentIcons(builder, context, "min-width: 56px; min-height: 56px;margin-left: 10px;");
            builder.CloseRegion();

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "style", "margin-left: 26px;");
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "doccaption1");
            builder.AddContent(115, context.DocumentCaption1);
            builder.CloseElement();
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "doccaption2");
            builder.AddContent(119, context.DocumentCaption2);
            builder.CloseElement();
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "doccaption3");
            builder.AddContent(123, context.DocumentCaption3);
            // Delete, properties, duplicate and merge buttons are rendered only inside the active
            // document's row, after its third caption.
            if (context.IsActive)
            {
                builder.OpenElement(124, "button");
                builder.AddAttribute(125, "id", "imgDocMore");
                builder.AddAttribute(126, "class", "iconbutton docbtndelete");
                builder.AddAttribute(127, "title", L["Button_Document_Delete_ToolTip"].Value);
                builder.AddAttribute(128, "style", "margin-left: auto; width: 28px; height: 28px;");
                builder.AddMarkupContent(129, "<svg class=\"icon\"><use xlink:href=\"#icon-delete\"></use></svg>");
                builder.CloseElement();
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "id", "imgDocMore");
                builder.AddAttribute(132, "class", "iconbutton");
                builder.AddAttribute(133, "title", L["Button_Document_Properties_ToolTip"].Value);
                builder.AddAttribute(134, "style", "width: 32px; height: 28px; margin-left: " + (context.IsActive ? "5px" : "auto"));
                builder.AddMarkupContent(135, "<svg class=\"icon\"><use xlink:href=\"#icon-editoutlined\"></use></svg>");
                builder.CloseElement();
                builder.OpenElement(137, "button");
                builder.AddAttribute(138, "id", "imgDocMore");
                builder.AddAttribute(139, "class", "iconbutton");
                builder.AddAttribute(140, "title", L["Button_Document_Duplicate_ToolTip"].Value);
                builder.AddAttribute(141, "style", "width: 32px; height: 28px; margin-left: " + (context.IsActive ? "0" : "auto"));
                builder.AddMarkupContent(142, "<svg class=\"icon\"><use xlink:href=\"#icon-duplicate\"></use></svg>");
                builder.CloseElement();
                // This wrapper stops the click from propagating and prevents its default action,
                // so a click on the merge button does not reach the row's onclick and reselect the
                // document.
                builder.OpenElement(144, "div");
                builder.AddEventStopPropagationAttribute(145, "onclick", true);
                builder.AddEventPreventDefaultAttribute(146, "onclick", true);
                builder.OpenElement(147, "button");
                builder.AddAttribute(148, "id", "imgDocMore");
                builder.AddAttribute(149, "class", "iconbutton");
                builder.AddAttribute(150, "title", L["Button_Document_MergeToPrevious_ToolTip"].Value);
                builder.AddAttribute(151, "style", "width: 34px; height: 28px; margin-right: -24px; margin-left: " + (context.IsActive ? "-3px" : "auto"));
                builder.AddMarkupContent(152, "<svg class=\"icon\"><use xlink:href=\"#icon-merge\"></use></svg>");
                builder.CloseElement();
                builder.CloseElement();
            }
            // The three closes end the third caption div, the margin wrapper and the row div, in
            // that order. Dropping one would leave the tree unbalanced.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Narrow layout: an 85px row of previous/next buttons above a 95px-high icon-only list.
        /// The list reads and writes the same ViewModel page and page size as the expanded list.
        /// </summary>
        private void BuildCollapsedView(RenderTreeBuilder builder)
        {
            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "style", "width: 85px; display: flex; justify-content:space-between; margin: 16px; align-items:center;");
            builder.OpenElement(174, "button");
            builder.AddAttribute(175, "class", "iconbutton iconblue");
            builder.AddAttribute(176, "title", L["Button_Document_Previous_ToolTip"].Value);
            builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectPrevDocument()));
            builder.AddAttribute(178, "style", "margin-left: 8px");
            builder.AddMarkupContent(179, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg>");
            builder.CloseElement();
            builder.OpenElement(181, "button");
            builder.AddAttribute(182, "class", "iconbutton iconblue");
            builder.AddAttribute(183, "title", L["Button_Document_Next_ToolTip"].Value);
            builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectNextDocument()));
            builder.AddMarkupContent(185, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "id", "listviewsmall");
            builder.AddAttribute(188, "style", "height:100%");
            builder.OpenComponent<TelerikListView<TreeDocumentViewModel>>(189);
            builder.AddComponentParameter(190, "Data", ViewModel.Documents);
            builder.AddComponentParameter(191, "Width", "100%");
            builder.AddComponentParameter(192, "Height", "95px");
            builder.AddComponentParameter(193, "Pageable", false);
            builder.AddComponentParameter(194, "PageSize", ViewModel.DocumentsPerPage);
            builder.AddComponentParameter(195, "Page", ViewModel.DocumentsPagerIndex);
            builder.AddComponentParameter(196, "PageChanged", EventCallback.Factory.Create<int>(this, (int value) => ViewModel.DocumentsPagerIndex = value));
            // Each item in the small list goes through BuildSmallDocumentItem, which draws icons
            // only, with no captions or buttons.
            builder.AddComponentParameter(197, "Template", (RenderFragment<TreeDocumentViewModel>)(context => itemBuilder => BuildSmallDocumentItem(itemBuilder, context)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one icon tile, 85px wide, for the collapsed list. Clicking it makes that
        /// document the current one, just as in the expanded row.
        /// </summary>
        private void BuildSmallDocumentItem(RenderTreeBuilder builder, TreeDocumentViewModel context)
        {
            builder.OpenElement(198, "div");
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", context.SelectedClass + " docheader");
            builder.AddAttribute(201, "style", "width:85px;");
            builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.CurrentDocumentViewer = context));
            builder.OpenRegion(203);
            // Fixed width and height here, where the expanded row passes minimum sizes, keep the
            // tile exactly 56px inside the narrow strip.
            BuildDocumentIcons(builder, context, "width: 56px; height: 56px; margin-left: 10px;");
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws a document's icons into whatever region the caller has opened. When high contrast
        /// is on, it first adds a valid/invalid circle badge. The main icon's symbol id comes from
        /// GetDocumentIconName, and its size comes from the caller's iconStyle.
        /// </summary>
        private void BuildDocumentIcons(RenderTreeBuilder builder, TreeDocumentViewModel context, string iconStyle)
        {
            if (ViewModel.IsEnableHighContrast)
            {
                builder.OpenElement(0, "svg");
                builder.AddAttribute(1, "class", "icon iconcontrast");
                // The badge repeats the validity state as a separate shape, so it is not conveyed
                // by the icon's colour alone.
                builder.AddMarkupContent(2, context.Document.IsExternalProcessValid
                    ? "<use xlink:href=\"#icon-circlevalid\"></use>"
                    : "<use xlink:href=\"#icon-circleinvalid\"></use>");
                builder.CloseElement();
            }
            builder.OpenElement(3, "svg");
            builder.AddAttribute(4, "style", iconStyle);
            builder.AddAttribute(5, "class", "icon");
            builder.AddMarkupContent(6, "<use xlink:href=\"#icon-" + GetDocumentIconName(context) + "\"></use>");
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the symbol name as "circle" + kind + colour, where the colour is "green" when the
        /// document passed external processing and "red" otherwise. For example, "Scan.JPG" that
        /// passed gives "circleimagegreen", and a mail that failed gives "circlemailred".
        /// </summary>
        private static string GetDocumentIconName(TreeDocumentViewModel context)
        {
            string kind;
            // Mail and mail-import origins always use the mail icon, whatever their file name
            // says.
            if (context.Document.OriginType == OriginTypes.Mail || context.Document.OriginType == OriginTypes.MailImport)
            {
                kind = "mail";
            }
            else
            {
                // Path.GetExtension returns the last extension including its dot, and ToLower
                // makes the match case-insensitive. For example, "report.tar.PDF" gives ".pdf",
                // while a name with no extension gives "" and falls to the default.
                switch (Path.GetExtension(context.Document.OriginalFileName).ToLower())
                {
                    case ".png":
                    case ".tif":
                    case ".gif":
                    case ".jpg":
                    case ".bmp":
                    case ".tiff":
                    case ".jpeg":
                        kind = "image";
                        break;
                    case ".pdf":
                        kind = "pdf";
                        break;
                    case ".doc":
                    case ".txt":
                    case ".rtf":
                    case ".docx":
                        kind = "word";
                        break;
                    case ".ppt":
                    case ".pptx":
                        kind = "ppt";
                        break;
                    case ".csv":
                    case ".xls":
                    case ".xlsx":
                        kind = "excel";
                        break;
                    // Any extension not listed falls back to the generic "document" icon.
                    default:
                        kind = "document";
                        break;
                }
            }
            // The returned name is inserted after "#icon-" by BuildDocumentIcons, so a matching
            // SVG symbol must exist for every kind and colour combination.
            return "circle" + kind + (context.Document.IsExternalProcessValid ? "green" : "red");
        }
    }
}
