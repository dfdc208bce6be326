// Test data: the package's one SCO. It finds the SCORM 2004 API on a parent window, resumes at the stored
// location, and on each page shown records the location, progress, completion status and suspend data and
// commits them; Finish ends the attempt.
(function () {
    "use strict";

    function findApi(win) {
        for (var i = 0; win && i < 10; i++) {
            if (win.API_1484_11) return win.API_1484_11;
            if (win.parent === win) break;
            win = win.parent;
        }
        return null;
    }

    var api = findApi(window.parent);
    var pages = document.querySelectorAll("section");
    var current = 0;

    function show(index) {
        current = index;
        pages.forEach(function (page, i) { page.hidden = i !== index; });
        if (!api) return;
        api.SetValue("cmi.location", "page-" + (index + 1));
        api.SetValue("cmi.progress_measure", String((index + 1) / pages.length));
        api.SetValue("cmi.completion_status", index === pages.length - 1 ? "completed" : "incomplete");
        api.SetValue("cmi.suspend_data", JSON.stringify({ visited: index + 1 }));
        api.Commit("");
    }

    window.addEventListener("load", function () {
        document.getElementById("api-status").textContent = api ? "" : "No SCORM API was found.";
        if (api) api.Initialize("");
        var match = /^page-(\d+)$/.exec(api ? api.GetValue("cmi.location") : "");
        show(match ? Math.min(pages.length, parseInt(match[1], 10)) - 1 : 0);
        document.querySelectorAll("[data-next]").forEach(function (button) {
            button.addEventListener("click", function () { show(current + 1); });
        });
        document.getElementById("finish").addEventListener("click", function () {
            if (api) api.Terminate("");
        });
    });
})();
