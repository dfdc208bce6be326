// Stand-in script of the file-reader library: what the chosen files of an <input type=file> hold.
export function count(input) { return input.files ? input.files.length : 0; }

export function info(input, index) {
    const file = input.files[index];
    return { name: file.name, size: file.size, type: file.type, lastModified: new Date(file.lastModified).toISOString() };
}

export function read(input, index) { return input.files[index]; }

export function clear(input) { input.value = ""; return null; }
