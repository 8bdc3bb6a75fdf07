// Client strings of the custom controls: an alert key (e.g. 'Alert_Frm_ValidationMsg') is asked of
// the translation handler named by the hidden field JSTranslationHandlerURL, for the tenant whose
// folder this script is served from (/<Tenant>/Common/JS/Localization.js); the key itself is used
// when no text comes back.
var AL_LocalizedStrings = {};
var AL_TenantName = (function () {
    var Scripts = document.getElementsByTagName ? document.getElementsByTagName('script') : [];
    for (var i = 0; i < Scripts.length; i++) {
        var Match = /\/([^\/]+)\/Common\/JS\/Localization\.js/i.exec(Scripts[i].src || '');
        if (Match) return Match[1];
    }
    return '';
})();

function GetLocalizedString(Key) {
    if (AL_LocalizedStrings[Key] !== undefined) {
        return AL_LocalizedStrings[Key];
    }
    var Text = Key;
    var Handler = document.getElementById('JSTranslationHandlerURL');
    if (Handler && Handler.value) {
        try {
            var Request = new XMLHttpRequest();
            Request.open('GET', Handler.value + (Handler.value.indexOf('?') < 0 ? '?' : '&') + 'TenantName=' + encodeURIComponent(AL_TenantName) + '&Key=' + encodeURIComponent(Key), false);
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
