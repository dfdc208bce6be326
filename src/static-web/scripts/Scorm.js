// ScormHelper: the SCORM values of the external course shown on this page (location, status, progress and
// suspend data). CsExternalCourseView sets them from the member's progress (init) and hears them back:
// UpdateProgress at each commit, then Finish when the course ends. The course reaches them through the
// SCORM API of external-course-component.js.
window.ScormHelper = (function () {
    "use strict";

    var component = null;
    var values = { location: "", status: "incomplete", progress: 0, data: "" };

    function report() {
        if (!component) return Promise.resolve();
        return component.invokeMethodAsync("UpdateProgress", values.location, values.status, values.progress, values.data);
    }

    return {
        init: function (dotNetRef, location, status, progress, data) {
            component = dotNetRef;
            values = { location: location || "", status: status || "incomplete", progress: progress || 0, data: data || "" };
        },
        get: function (name) {
            return values[name];
        },
        set: function (name, value) {
            values[name] = value;
        },
        commit: report,
        finish: function () {
            var finishing = component;
            return report().then(function () {
                if (finishing) return finishing.invokeMethodAsync("Finish");
            });
        },
        dispose: function () {
            component = null;
        }
    };
})();
