// Script of the Blazor.FileReader stand-in: the files chosen in an <input type="file">.
window.blazorFileReader = {
    count: input => input.files.length,
    readText: (input, index) => input.files[index].text()
};
