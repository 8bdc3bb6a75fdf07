// Client strings of the custom controls: an alert key (e.g. 'Alert_Frm_ValidationMsg') is asked of
// the translation handler named by the hidden field JSTranslationHandlerURL; the key itself is used
// when no text comes back.
var AL_LocalizedStrings = {};

function GetLocalizedString(Key) {
    if (AL_LocalizedStrings[Key] !== undefined) {
        return AL_LocalizedStrings[Key];
    }
    var Text = Key;
    var Handler = document.getElementById('JSTranslationHandlerURL');
    if (Handler && Handler.value) {
        try {
            var Request = new XMLHttpRequest();
            Request.open('GET', Handler.value + (Handler.value.indexOf('?') < 0 ? '?' : '&') + 'Key=' + encodeURIComponent(Key), false);
            Request.send(null);
            if (Request.status == 200 && Request.responseText) {
                Text = Request.responseText;
            }
        } catch (e) {
        }
    }
    AL_LocalizedStrings[Key] = Text;
    return Text;
}
