// CoreHelpers: element classes, screen-size checks and the address bar, for the library's C#
// (IJSRuntime calls "CoreHelpers.*") and for inline handlers in its markup.
window.CoreHelpers = (function () {
    "use strict";

    function byId(id) {
        return id ? document.getElementById(String(id)) : null;
    }

    // The width of one rem in pixels, read from the host page's 1rem probe (#single-rem-unit).
    function remPixels() {
        var probe = document.getElementById("single-rem-unit");
        var width = probe ? probe.getBoundingClientRect().width : 0;
        return width > 0 ? width : parseFloat(getComputedStyle(document.documentElement).fontSize) || 16;
    }

    // Breakpoints in rems: tablet portrait from 48rem, tablet landscape from 64rem.
    function viewportRems() {
        return window.innerWidth / remPixels();
    }

    return {
        addClass: function (id, className) {
            var el = byId(id);
            if (el) el.classList.add(className);
        },
        removeClass: function (id, className) {
            var el = byId(id);
            if (el) el.classList.remove(className);
        },
        toggleClass: function (id, className) {
            var el = byId(id);
            if (el) el.classList.toggle(className);
        },
        remPixels: remPixels,
        isMobile: function () {
            return viewportRems() < 48;
        },
        isTabp: function () {
            return viewportRems() >= 48;
        },
        isTabl: function () {
            return viewportRems() >= 64;
        },
        // Scrolls the element into view, smoothly.
        scrollToObject: function (id) {
            var el = byId(id);
            if (el) el.scrollIntoView({ behavior: "smooth", block: "start" });
        },
        getUrl: function () {
            return window.location.href;
        },
        // Writes a new address (e.g. paging and search in the query string) without navigating
        // and without a new history entry; returns the address now shown.
        changeUrl: function (url) {
            if (url && url !== window.location.href) {
                window.history.replaceState(window.history.state, "", url);
            }
            return window.location.href;
        }
    };
})();
