// CsRichTextEditor: the rich-text control's contenteditable editor. Most calls get the editor
// element itself; setHtml gets its id. A selection is saved before the link and table panels
// take focus, and restored before their insert.
window.CsRichTextEditor = (function () {
    "use strict";

    var saved = new WeakMap();

    function editorFor(target) {
        return typeof target === "string" ? document.getElementById(target) : target;
    }

    function rangeInside(editor) {
        var selection = window.getSelection();
        if (!editor || !selection || selection.rangeCount === 0) return null;
        var range = selection.getRangeAt(0);
        return editor.contains(range.commonAncestorContainer) ? range : null;
    }

    // The range to act on: the live selection inside the editor, else the saved one.
    function currentRange(editor) {
        return rangeInside(editor) || saved.get(editor) || null;
    }

    function select(range) {
        var selection = window.getSelection();
        selection.removeAllRanges();
        selection.addRange(range);
    }

    // Focuses the editor with the caret in the current range, or at the end of its content.
    function focusEditor(editor) {
        var range = currentRange(editor);
        editor.focus();
        if (range) {
            select(range);
        } else {
            range = document.createRange();
            range.selectNodeContents(editor);
            range.collapse(false);
            select(range);
        }
    }

    function anchorAtSelection(editor) {
        var range = currentRange(editor);
        if (!range) return null;
        var node = range.commonAncestorContainer;
        if (node.nodeType !== 1) node = node.parentNode;
        var anchor = node && node.closest ? node.closest("a") : null;
        if (!anchor) {
            // A selection that wraps a whole link: look for a link inside the range.
            var links = editor.querySelectorAll("a");
            for (var i = 0; i < links.length; i++) {
                if (range.intersectsNode(links[i])) { anchor = links[i]; break; }
            }
        }
        return anchor && editor.contains(anchor) ? anchor : null;
    }

    function escapeHtml(text) {
        var div = document.createElement("div");
        div.textContent = text == null ? "" : String(text);
        return div.innerHTML;
    }

    function insertHtml(editor, html) {
        focusEditor(editor);
        if (!document.execCommand("insertHTML", false, html)) {
            editor.insertAdjacentHTML("beforeend", html);
        }
    }

    return {
        setDefaults: function (editor) {
            document.execCommand("defaultParagraphSeparator", false, "p");
            document.execCommand("styleWithCSS", false, false);
        },
        getInnerHtml: function (editor) {
            editor = editorFor(editor);
            return editor ? editor.innerHTML : "";
        },
        clearHtml: function (editor) {
            editor = editorFor(editor);
            if (editor) editor.innerHTML = "";
        },
        setHtml: function (id, html) {
            var editor = editorFor(String(id));
            if (editor) editor.innerHTML = html == null ? "" : html;
        },
        saveSelection: function (editor) {
            var range = rangeInside(editor);
            if (range) saved.set(editor, range.cloneRange());
        },
        clearSelection: function (editor) {
            if (editor) saved.delete(editor);
            return "";
        },
        restoreSelection: function (editor) {
            if (editor) focusEditor(editor);
        },
        // execCommand formats: bold, italic, underline, strikeThrough, removeFormat,
        // justifyLeft/Center/Right, insertUnorderedList, insertOrderedList, formatBlock (value = tag).
        formatSelection: function (editor, format, value) {
            if (!editor) return "";
            focusEditor(editor);
            if (format === "formatBlock" && value) value = "<" + value + ">";
            document.execCommand(format, false, value || null);
            return editor.innerHTML;
        },
        addTag: function (editor, tag) {
            if (!editor || !tag) return;
            if (tag === "hr") {
                focusEditor(editor);
                document.execCommand("insertHorizontalRule", false, null);
            } else {
                insertHtml(editor, "<" + tag + "></" + tag + ">");
            }
        },
        addTable: function (editor, cols, rows, useHeaderRow) {
            if (!editor) return;
            var c = Math.max(1, parseInt(cols, 10) || 3), r = Math.max(1, parseInt(rows, 10) || 3);
            var html = "<table>";
            for (var i = 0; i < r; i++) {
                var cell = useHeaderRow && i === 0 ? "th" : "td";
                if (useHeaderRow && i === 0) html += "<thead>";
                if (useHeaderRow ? i === 1 : i === 0) html += "<tbody>";
                html += "<tr>";
                for (var j = 0; j < c; j++) html += "<" + cell + "><br></" + cell + ">";
                html += "</tr>";
                if (useHeaderRow && i === 0) html += "</thead>";
            }
            if (!useHeaderRow || r > 1) html += "</tbody>";
            html += "</table><p><br></p>";
            insertHtml(editor, html);
        },
        getSelectionHyperlinkUrl: function (editor) {
            var a = anchorAtSelection(editor);
            return a ? a.getAttribute("href") || "" : "";
        },
        getSelectionHyperlinkTooltip: function (editor) {
            var a = anchorAtSelection(editor);
            return a ? a.getAttribute("title") || "" : "";
        },
        getSelectionHyperlinkTarget: function (editor) {
            var a = anchorAtSelection(editor);
            return a ? a.getAttribute("target") || "" : "";
        },
        // Edits the link at the selection, or links the selected text; with nothing selected the
        // address itself is inserted as the link's text.
        addSelectionHyperlink: function (editor, url, tooltip, target) {
            if (!editor) return "";
            url = url || "#";
            var anchors = [];
            var existing = anchorAtSelection(editor);
            if (existing) {
                anchors.push(existing);
            } else {
                var range = currentRange(editor);
                if (!range || range.collapsed) {
                    insertHtml(editor, "<a href=\"" + escapeHtml(url) + "\">" + escapeHtml(url) + "</a>");
                } else {
                    focusEditor(editor);
                    document.execCommand("createLink", false, url);
                }
                var links = editor.querySelectorAll("a[href]");
                for (var i = 0; i < links.length; i++) {
                    if (links[i].getAttribute("href") === url) anchors.push(links[i]);
                }
            }
            anchors.forEach(function (a) {
                a.setAttribute("href", url);
                if (tooltip) a.setAttribute("title", tooltip); else a.removeAttribute("title");
                if (target) a.setAttribute("target", target); else a.removeAttribute("target");
            });
            return editor.innerHTML;
        },
        removeSelectionHyperlink: function (editor) {
            if (!editor) return;
            var a = anchorAtSelection(editor);
            if (!a) return;
            var parent = a.parentNode;
            while (a.firstChild) parent.insertBefore(a.firstChild, a);
            parent.removeChild(a);
            saved.delete(editor);
        }
    };
})();
