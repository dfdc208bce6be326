// JsHelpers: focus, clipboard, opening a tab, closing the tree and menu layouts, and dragging units onto drop
// targets (through interact.js where the host page loads it), for the library's C# and markup.
window.JsHelpers = (function () {
    "use strict";

    function byId(id) {
        return id ? document.getElementById(String(id)) : null;
    }

    return {
        setFocusById: function (id) {
            var el = byId(id);
            if (el) el.focus();
        },
        setFocusBySelector: function (selector) {
            var el = document.querySelector(selector);
            if (el) el.focus();
        },
        setBlurById: function (id) {
            var el = byId(id);
            if (el) el.blur();
        },
        // Opens the address in a new tab (a linked course on another site).
        openTab: function (url) {
            if (url) window.open(url, "_blank", "noopener");
        },
        copyText: function (text) {
            text = text == null ? "" : String(text);
            if (navigator.clipboard && window.isSecureContext) {
                return navigator.clipboard.writeText(text);
            }
            // Outside a secure context the clipboard API is missing: copy from a hidden textarea.
            var area = document.createElement("textarea");
            area.value = text;
            area.setAttribute("readonly", "");
            area.style.position = "fixed";
            area.style.left = "-9999px";
            document.body.appendChild(area);
            area.select();
            try { document.execCommand("copy"); } finally { document.body.removeChild(area); }
        },
        // A tree or menu layout is open while it carries the "open" class.
        closeTree: function (id) {
            var el = byId(id);
            if (el) el.classList.remove("open");
        },
        closeMenu: function (id) {
            var el = byId(id);
            if (el) el.classList.remove("open");
        },
        // Elements matching the selector (now or later) can be dragged; they snap back when
        // dropped, since the drop target's handler reorders the items in C#.
        startDraggableUnits: function (selector) {
            if (!window.interact || !selector) return;
            interact(selector).draggable({
                autoScroll: true,
                listeners: {
                    start: function (event) {
                        event.target.classList.add("dragging");
                    },
                    move: function (event) {
                        var target = event.target;
                        var x = (parseFloat(target.getAttribute("data-x")) || 0) + event.dx;
                        var y = (parseFloat(target.getAttribute("data-y")) || 0) + event.dy;
                        target.style.transform = "translate(" + x + "px, " + y + "px)";
                        target.setAttribute("data-x", x);
                        target.setAttribute("data-y", y);
                    },
                    end: function (event) {
                        var target = event.target;
                        target.style.transform = "";
                        target.removeAttribute("data-x");
                        target.removeAttribute("data-y");
                        target.classList.remove("dragging");
                    }
                }
            });
        },
        // A drop on an element matching the selector calls the .NET method with the dragged
        // element's id, the drop target's id and the property index.
        setDroppableUnit: function (selector, methodName, propertyIndex, dotNetRef) {
            if (!window.interact || !selector || !dotNetRef) return;
            interact(selector).dropzone({
                accept: ".draggable",
                overlap: "pointer",
                ondragenter: function (event) { event.target.classList.add("drop-over"); },
                ondragleave: function (event) { event.target.classList.remove("drop-over"); },
                ondrop: function (event) {
                    event.target.classList.remove("drop-over");
                    var drag = event.relatedTarget, drop = event.target;
                    if (!drag || !drop || drag === drop) return;
                    dotNetRef.invokeMethodAsync(methodName, drag.id, drop.id,
                        propertyIndex == null ? null : String(propertyIndex));
                }
            });
        }
    };
})();
