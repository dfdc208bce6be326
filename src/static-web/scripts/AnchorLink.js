// AnchorLink: scrolls to an element of the page by its id (a settings section named in the
// address's hash), for the library's C#.
window.anchorLink = (function () {
    "use strict";

    return {
        scrollIntoView: function (id) {
            var el = id ? document.getElementById(String(id).replace(/^#/, "")) : null;
            if (el) el.scrollIntoView({ behavior: "smooth", block: "start" });
        }
    };
})();
