// The SCORM run-time API that an external course finds on the page showing it: window.API (SCORM 1.2) and
// window.API_1484_11 (SCORM 2004). The data model values the course reads and writes are ScormHelper's;
// a commit reports them, and finishing the course reports them and ends it.
(function () {
    "use strict";

    var names = {
        "cmi.location": "location",
        "cmi.core.lesson_location": "location",
        "cmi.completion_status": "status",
        "cmi.core.lesson_status": "status",
        "cmi.progress_measure": "progress",
        "cmi.suspend_data": "data"
    };
    var lastError = "0";

    function ok() {
        lastError = "0";
        return "true";
    }

    function getValue(name) {
        if (name === "cmi.success_status") {
            lastError = "0";
            return ScormHelper.get("status") === "passed" ? "passed" : "unknown";
        }
        if (!names[name]) {
            lastError = "401";
            return "";
        }
        lastError = "0";
        var value = ScormHelper.get(names[name]);
        return value == null ? "" : String(value);
    }

    // A "passed" success status counts as the course's status; other success statuses leave it.
    function setValue(name, value) {
        if (name === "cmi.success_status") {
            if (value === "passed") ScormHelper.set("status", "passed");
            return ok();
        }
        if (!names[name]) {
            lastError = "401";
            return "false";
        }
        ScormHelper.set(names[name], names[name] === "progress" ? parseFloat(value) || 0 : String(value));
        return ok();
    }

    function commit() {
        ScormHelper.commit();
        return ok();
    }

    function finish() {
        ScormHelper.finish();
        return ok();
    }

    function getLastError() {
        return lastError;
    }

    function getErrorString(code) {
        return { "0": "No error", "401": "Undefined data model element" }[code] || "";
    }

    window.API_1484_11 = {
        Initialize: ok, Terminate: finish, GetValue: getValue, SetValue: setValue, Commit: commit,
        GetLastError: getLastError, GetErrorString: getErrorString, GetDiagnostic: getErrorString
    };
    window.API = {
        LMSInitialize: ok, LMSFinish: finish, LMSGetValue: getValue, LMSSetValue: setValue, LMSCommit: commit,
        LMSGetLastError: getLastError, LMSGetErrorString: getErrorString, LMSGetDiagnostic: getErrorString
    };
})();
