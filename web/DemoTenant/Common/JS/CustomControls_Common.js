// Client functions the custom controls' generated script calls (the Form control's ValidateForm_<ID>,
// Frm_WS_<ID>, HandleSubmit_<ID>, field events). Each Validate_* function returns true when the
// field is valid; on a failure it remembers the first failing control for the focus.
var GlobalVariableControlIDFormValidation = null;

function AL_Element(ControlID) {
    var Element = document.getElementById(ControlID);
    if (Element == null && ControlID) {
        // Radio button and check box lists are named by their server ID, the end of their client ID.
        Element = document.querySelector("[id$='" + ControlID + "']");
    }
    return Element;
}

function AL_Value(ControlID) {
    var Element = AL_Element(ControlID);
    return (Element == null || Element.value == null) ? null : Element.value.replace(/^\s+|\s+$/g, '');
}

function AL_Failed(ControlID) {
    if (GlobalVariableControlIDFormValidation == null || GlobalVariableControlIDFormValidation == '') {
        GlobalVariableControlIDFormValidation = ControlID;
    }
    var Element = AL_Element(ControlID);
    if (Element != null && Element.className.indexOf('ValidationError') < 0) {
        Element.className += ' ValidationError';
    }
    return false;
}

function AL_Passed(ControlID) {
    var Element = AL_Element(ControlID);
    if (Element != null) {
        Element.className = Element.className.replace(/ ?ValidationError/g, '');
    }
    return true;
}

function AL_Number(Value, GroupSymbol, DecimalSymbol) {
    if (GroupSymbol) Value = Value.split(GroupSymbol).join('');
    if (DecimalSymbol && DecimalSymbol != '.') Value = Value.split(DecimalSymbol).join('.');
    return Value;
}

function Validate_Mandatory(ControlID, AlertMessageID, UIType, NotExpectedValue) {
    var Element = AL_Element(ControlID);
    var Value = null;
    switch ((UIType || '').toUpperCase()) {
        case 'RADIOBUTTON':
        case 'CHECKBOX':
            if (Element == null) return true;
            var Inputs = Element.getElementsByTagName('input');
            for (var i = 0; i < Inputs.length; i++) {
                if (Inputs[i].checked) return AL_Passed(ControlID);
            }
            return AL_Failed(ControlID);
        case 'RANGECALENDAR':
            if (AL_Value(ControlID + '_From') && AL_Value(ControlID + '_To')) return AL_Passed(ControlID);
            return AL_Failed(ControlID + '_From');
        case 'BINDER':
        case 'FILEBINDER':
        case 'MULTISELECT':
        case 'LISTCONTROL':
            Value = AL_Value(ControlID);
            return (Value != null && Value != '' && Value != '0') ? true : AL_Failed(ControlID);
        case 'FILEBROWSER':
            return AL_Value(ControlID) == 'YES' ? true : AL_Failed(ControlID);
        case 'DROPDOWNLIST':
            if (Element == null) return true;
            Value = AL_Value(ControlID);
            if (Value == '' || (NotExpectedValue != 'none' && Value == NotExpectedValue)) return AL_Failed(ControlID);
            return AL_Passed(ControlID);
        default:
            if (Element == null) return true;
            return AL_Value(ControlID) != '' ? AL_Passed(ControlID) : AL_Failed(ControlID);
    }
}

function Validate_Numeric(ControlID, AlertMessageID, GroupSymbol, Event, AllowNegative) {
    var Value = AL_Value(ControlID);
    if (Value == null || Value == '') return AL_Passed(ControlID);
    var Pattern = AllowNegative === false ? /^\d+$/ : /^-?\d+$/;
    return Pattern.test(AL_Number(Value, GroupSymbol, null)) ? AL_Passed(ControlID) : AL_Failed(ControlID);
}

function Validate_Float(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits, Event, AllowNegative) {
    var Value = AL_Value(ControlID);
    if (Value == null || Value == '') return AL_Passed(ControlID);
    var Number = AL_Number(Value, GroupSymbol, DecimalSymbol);
    var Pattern = new RegExp('^' + (AllowNegative === false ? '' : '-?') + '\\d*(\\.\\d{0,' + (Digits === '' || Digits == null ? 2 : Digits) + '})?$');
    return (Number != '' && Number != '.' && Pattern.test(Number)) ? AL_Passed(ControlID) : AL_Failed(ControlID);
}

function ValidateFloatOnBlur(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits, Event, AllowNegative) {
    if (!Validate_Float(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits, Event, AllowNegative) && AlertMessageID) {
        ShowAlert(AlertMessageID);
    }
}

function Validate_Currency(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits) {
    return Validate_Float(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits, null, true);
}

function ValidateCurrencyOnBlur(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits) {
    if (!Validate_Currency(ControlID, AlertMessageID, DecimalSymbol, GroupSymbol, Digits) && AlertMessageID) {
        ShowAlert(AlertMessageID);
    }
}

function Validate_Range(ControlID, AlertMessageID, GroupSymbol, MinValue, MaxValue) {
    var Value = AL_Value(ControlID);
    if (Value == null || Value == '') return AL_Passed(ControlID);
    var Number = parseFloat(AL_Number(Value, GroupSymbol, null));
    if (isNaN(Number)) return AL_Failed(ControlID);
    if (MinValue !== '' && Number < parseFloat(MinValue)) return AL_Failed(ControlID);
    if (MaxValue !== '' && Number > parseFloat(MaxValue)) return AL_Failed(ControlID);
    return AL_Passed(ControlID);
}

function Validate_Alphabetic(ControlID, AlertMessageID) {
    var Value = AL_Value(ControlID);
    return (Value == null || /^[A-Za-z\s]*$/.test(Value)) ? AL_Passed(ControlID) : AL_Failed(ControlID);
}

function Validate_AlphaNumeric(ControlID, AlertMessageID) {
    var Value = AL_Value(ControlID);
    return (Value == null || /^[A-Za-z0-9\s]*$/.test(Value)) ? AL_Passed(ControlID) : AL_Failed(ControlID);
}

function Validate_EmailAddress(ControlID, AlertMessageID) {
    var Value = AL_Value(ControlID);
    if (Value == null || Value == '') return AL_Passed(ControlID);
    return /^[^\s@,;]+@[^\s@,;]+\.[^\s@,;]+$/.test(Value) ? AL_Passed(ControlID) : AL_Failed(ControlID);
}

function Validate_RangeCalendar_DateRange(ControlID) {
    var From = AL_Value(ControlID + '_From'), To = AL_Value(ControlID + '_To');
    if (!From || !To) return true;
    var FromDate = Date.parse(From), ToDate = Date.parse(To);
    if (isNaN(FromDate) || isNaN(ToDate)) return true;
    return FromDate <= ToDate ? AL_Passed(ControlID) : AL_Failed(ControlID + '_From');
}

// Shows the characters left of MaxLength in the field's count label; false when the text is too long.
function FRM_UpdateCharacterCount(Source, ControlID, MaxLength, ResourceKey) {
    var Value = AL_Value(ControlID);
    if (Value == null) return true;
    var Left = parseInt(MaxLength, 10) - Value.replace(/\r\n/g, '\n').length;
    var Label = AL_Element(ControlID.replace(/_(EB|TA)_/, '_MaxCount_'));
    if (Label != null) Label.innerHTML = GetLocalizedString(ResourceKey).replace('$REMAININGCHARCNT$', Left);
    return Left >= 0 ? AL_Passed(ControlID) : AL_Failed(ControlID);
}

function Validate_Mandatory_CustomControl_Multiselect(ControlID, AlertMessageID, UIType, NotExpectedValue, Event) {
    return Validate_Mandatory(ControlID, AlertMessageID, 'MULTISELECT', NotExpectedValue);
}

function Validate_Mandatory_CustomControl_FileBrowser(ControlID, AlertMessageID, UIType, NotExpectedValue, Event) {
    return Validate_Mandatory(ControlID, AlertMessageID, 'FILEBROWSER', NotExpectedValue);
}

function ShowAlert(AlertKey) {
    alert(GetLocalizedString(AlertKey));
}

// After a post back whose validation failed on the client, runs the form's validation again to
// show its alert (the hidden ShowAlert_<ID> field says whether to).
function ShowFormValidationAlert(ValidateFunctionName, ShowAlertID) {
    if (typeof window[ValidateFunctionName] == 'function') {
        window[ValidateFunctionName]();
    }
}

// The web-service button: validates the service's mandatory fields (Frm_WS_<ID>) and posts back
// with the service ID as the event argument.
function Frm_HandleWebServiceInvoke(ControlID, WebServiceID) {
    var Validate = window['Frm_WS_' + WebServiceID];
    if (typeof Validate == 'function' && !Validate()) return;
    __doPostBack(ControlID, WebServiceID);
}

function FRM_ShowWSJavascriptError(Message) {
    alert(Message);
}

function OpenNewWindow(URL, Name, Features) {
    return window.open(URL, Name || '', Features || '');
}

function HandleMultiSelect(Params) {
    OpenNewWindow(Params, '', 'width=600,height=450,scrollbars=yes');
}

function HandleSpecialType(Params) {
    OpenNewWindow(Params, '', 'width=600,height=450,scrollbars=yes');
}

function GetChangeFieldDetails(Event, FieldNameInSchema, ObjectType, ObjectTypeName, RelationshipName, PrimaryKeyValue) {
    alert(FieldNameInSchema + ' (' + ObjectTypeName + ' ' + PrimaryKeyValue + ')');
}

function ClearCalendar(ControlID) {
    var Element = AL_Element(ControlID);
    if (Element != null) Element.value = '';
    var Hidden = AL_Element(ControlID + '_Hidden');
    if (Hidden != null) Hidden.value = '';
}

// Adds (once) a script block, by id, inside the given container.
function LoadDynamicJavascript(ContainerID, ScriptID, ScriptText) {
    if (document.getElementById(ScriptID) != null) return;
    var Script = document.createElement('script');
    Script.type = 'text/javascript';
    Script.id = ScriptID;
    Script.text = ScriptText;
    (document.getElementById(ContainerID) || document.body).appendChild(Script);
}

function LoadScript(URL) {
    var Script = document.createElement('script');
    Script.type = 'text/javascript';
    Script.src = URL;
    document.getElementsByTagName('head')[0].appendChild(Script);
}
