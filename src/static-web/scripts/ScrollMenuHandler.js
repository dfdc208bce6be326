// ScrollMenuHandler: empty on purpose. Both host components (CsClientHostScripts,
// CsBackOfficeHostScripts) load it on every page, but no code calls into it and the product's own
// script is not in this repository; it is shipped empty so the page's request finds a file.
