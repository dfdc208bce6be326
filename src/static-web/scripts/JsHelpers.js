// JsHelpers: focus, clipboard, closing the tree and menu layouts, opening a tab, hiding and showing elements, downloads,
// and dragging units onto drop targets (through interact.js where the host page loads it), for the
// library's C# and markup.
window.JsHelpers = (function () {
    "use strict";

    function byId(id) {
        return id ? document.getElementById(String(id)) : null;
    }

    function closeLayout(id) {
        var el = byId(id);
        if (el) el.classList.remove("open");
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
        closeTree: closeLayout,
        closeMenu: closeLayout,
        // Hidden elements carry the "hide" class.
        hideObject: function (id) {
            var el = byId(id);
            if (el) el.classList.add("hide");
        },
        unhideObject: function (id) {
            var el = byId(id);
            if (el) el.classList.remove("hide");
        },
        // Hides every element of the class.
        hideObjects: function (className) {
            Array.prototype.forEach.call(document.getElementsByClassName(className), function (el) {
                el.classList.add("hide");
            });
        },
        // Saves the file at the address under the name given.
        download: function (url, filename) {
            var link = document.createElement("a");
            link.href = url;
            link.download = filename || "";
            link.style.display = "none";
            document.body.appendChild(link);
            link.click();
            document.body.removeChild(link);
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
        },
        // Shows and hides by the "hide" class (loading views and content areas).
        hideObject: function (id) {
            var el = byId(id);
            if (el) el.classList.add("hide");
        },
        unhideObject: function (id) {
            var el = byId(id);
            if (el) el.classList.remove("hide");
        },
        // An editor (or a block's editor) shows its content fields or its settings fields: the
        // element carries "showing-content" or "showing-settings", and its own tab links (not
        // those of the blocks inside it) carry "active".
        setContentTab: function (id, tab) {
            var el = byId(id);
            if (!el) return;
            el.classList.remove("showing-content", "showing-settings");
            el.classList.add("showing-" + tab);
            el.querySelectorAll(".content-tab, .settings-tab").forEach(function (link) {
                if (link.parentElement.closest(".showing-content, .showing-settings") !== el) return;
                link.classList.toggle("active", link.classList.contains(tab + "-tab"));
            });
        },
        // A block (or the block picker's drawer) is open unless it carries "collapsed"; its
        // chevron, if it has one, turns with it.
        toggleUnit: function (id, expanded) {
            var el = byId(id);
            if (el) el.classList.toggle("collapsed", !expanded);
            var chevron = byId(id + "-chevron");
            if (chevron) chevron.classList.toggle("fa-rotate-90", !!expanded);
        },
        // The Client app's preview of an item, in a window of the device's size.
        openPreview: function (url, width, height) {
            var features = width > 0 && height > 0 ? "width=" + width + ",height=" + height + ",resizable=yes,scrollbars=yes" : "";
            window.open(url, "garmerio-preview", features);
        },
        // Saves base64 data as a file with the given type and name, as the browser's download.
        downloadBytes: function (base64, contentType, fileName) {
            var binary = atob(base64 || ""), bytes = new Uint8Array(binary.length);
            for (var i = 0; i < binary.length; i++) bytes[i] = binary.charCodeAt(i);
            var url = URL.createObjectURL(new Blob([bytes], { type: contentType || "application/octet-stream" }));
            var link = document.createElement("a");
            link.href = url;
            link.download = fileName || "download";
            document.body.appendChild(link);
            link.click();
            document.body.removeChild(link);
            setTimeout(function () { URL.revokeObjectURL(url); }, 1000);
        }
    };
})();
