// Client side of OzGPC_LoginAndSecurity; the element IDs are the label plus "_label", "_input",
// "_cancel" and "_warningImage".
function fieldElement(label, suffix) {
    return document.getElementById(label + suffix);
}

// The first call opens the field for editing; the second closes it, and the warning image shows
// when the value differs from the one the page was loaded with.
function editOrSubmitData(label) {
    var input = fieldElement(label, "_input");
    var value = fieldElement(label, "_label");
    var startEditing = input.classList.contains("hiddenField");
    if (!startEditing) {
        value.textContent = input.value;
        fieldElement(label, "_warningImage").classList.toggle("hiddenField", input.value === input.defaultValue);
    }

    input.classList.toggle("hiddenField", !startEditing);
    fieldElement(label, "_cancel").classList.toggle("hiddenField", !startEditing);
    value.classList.toggle("hiddenField", startEditing);
}

function onCancelClick(label) {
    var input = fieldElement(label, "_input");
    input.value = input.defaultValue;
    fieldElement(label, "_label").textContent = input.defaultValue;
    fieldElement(label, "_label").classList.remove("hiddenField");
    input.classList.add("hiddenField");
    fieldElement(label, "_cancel").classList.add("hiddenField");
    fieldElement(label, "_warningImage").classList.add("hiddenField");
}

// Posts the client action "OnSubmit" to the control of that ID, with the value of each input
// field inside it keyed by its element ID.
function collectData(id) {
    var data = new URLSearchParams();
    data.append("ca", "OnSubmit");
    data.append("id", id);
    document.getElementById(id).querySelectorAll(".inputField").forEach(function (input) {
        data.append(input.id, input.value);
    });
    fetch(window.location.href, { method: "POST", body: data });
}
