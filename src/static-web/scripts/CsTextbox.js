// CsTextbox: the textbox control's growing textarea and a direct read of its value.
window.CsTextbox = (function () {
    "use strict";

    return {
        // Grows (or shrinks) a textarea to fit its text.
        textareaAutoHeight: function (id) {
            var el = document.getElementById(String(id));
            if (!el || el.tagName !== "TEXTAREA") return;
            el.style.height = "auto";
            el.style.height = el.scrollHeight + "px";
        },
        getValue: function (id) {
            var el = document.getElementById(String(id));
            return el && el.value != null ? el.value : null;
        }
    };
})();
