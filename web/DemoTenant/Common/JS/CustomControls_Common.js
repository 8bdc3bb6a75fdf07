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
    var Element = AL_Element(ControlID);
    if (GlobalVariableControlIDFormValidation == null || GlobalVariableControlIDFormValidation == '') {
        // The element's client id: a list found by its server id must be found again by getElementById.
        GlobalVariableControlIDFormValidation = Element != null ? Element.id : ControlID;
    }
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
        case 'CALENDAR':
            if (AL_Element(ControlID + '_TxtDate') == null) return true;
            return AL_Value(ControlID + '_TxtDate') != '' ? AL_Passed(ControlID + '_TxtDate') : AL_Failed(ControlID + '_TxtDate');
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
function FRM_UpdateCharacterCount(Source, ControlID, AlertMessageID, MaxLength, ResourceKey) {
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
    var Element = AL_Element(ControlID + '_TxtDate');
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

// Calendar dependencies (hidden fields written by the Form): <Calendar>_HiddenValue lists the
// dependant date boxes ($AL$), <Dependant>_DependsOnFields the dates they follow (#AL# between
// entries: source box $AL$ ADD|SUBTRACT $AL$ days $AL$ months $AL$ years $AL$ field name) and
// <Dependant>_Formula the fields used (MIN(...) takes the earliest date, otherwise the latest).
var AL_MonthNames = ['January', 'February', 'March', 'April', 'May', 'June', 'July', 'August', 'September', 'October', 'November', 'December'];

function AL_ParseDate(Text, Format) {
    var Tokens = (Format || 'MM/dd/yyyy').match(/(d+|M+|y+|[^dMy]+)/g), Day = 1, Month = 0, Year = 0, Rest = Text;
    for (var i = 0; i < Tokens.length && Rest.length > 0; i++) {
        var Token = Tokens[i], Part;
        if (/^M{3,}$/.test(Token)) {
            Part = /^[A-Za-z]+/.exec(Rest);
            if (!Part) return null;
            for (var m = 0; m < 12; m++) if (AL_MonthNames[m].toLowerCase().indexOf(Part[0].toLowerCase()) == 0) Month = m;
        } else if (/^[dMy]/.test(Token)) {
            Part = /^\d+/.exec(Rest);
            if (!Part) return null;
            if (Token.charAt(0) == 'd') Day = parseInt(Part[0], 10); else if (Token.charAt(0) == 'M') Month = parseInt(Part[0], 10) - 1; else Year = parseInt(Part[0], 10);
        } else {
            Part = [Rest.substr(0, Token.length)];
        }
        Rest = Rest.substr(Part[0].length);
    }
    return Year > 0 ? new Date(Year, Month, Day) : null;
}

function AL_FormatDate(Date_, Format) {
    var Pad = function (n) { return n < 10 ? '0' + n : '' + n; };
    return (Format || 'MM/dd/yyyy').replace(/(d+|M+|y+)/g, function (Token) {
        switch (Token) {
            case 'd': return '' + Date_.getDate();
            case 'dd': return Pad(Date_.getDate());
            case 'M': return '' + (Date_.getMonth() + 1);
            case 'MM': return Pad(Date_.getMonth() + 1);
            case 'MMM': return AL_MonthNames[Date_.getMonth()].substr(0, 3);
            case 'MMMM': return AL_MonthNames[Date_.getMonth()];
            default: return '' + Date_.getFullYear();
        }
    });
}

function UpdateDependantCalendars(ControlID) {
    var List = AL_Element(ControlID + '_HiddenValue');
    if (List == null || !List.value) return;
    var Dependants = List.value.split('$AL$');
    for (var i = 0; i < Dependants.length; i++) {
        if (!Dependants[i]) continue;
        var DependantID = Dependants[i].replace(/_TxtDate$/, '');
        var DependsOn = AL_Element(DependantID + '_DependsOnFields'), Formula = AL_Element(DependantID + '_Formula');
        var Target = AL_Element(Dependants[i]);
        if (DependsOn == null || Target == null) continue;
        var Result = null, UseMin = Formula != null && /^\s*MIN\s*\(/i.test(Formula.value);
        var Entries = DependsOn.value.split('#AL#');
        for (var j = 0; j < Entries.length; j++) {
            var Parts = Entries[j].split('$AL$'), Source = AL_Element(Parts[0]);
            if (Source == null || !Source.value || (Formula != null && Formula.value && Formula.value.indexOf(Parts[5]) < 0)) continue;
            var Date_ = AL_ParseDate(Source.value, Source.getAttribute ? Source.getAttribute('data-dateformat') : null);
            if (Date_ == null) continue;
            var Sign = (Parts[1] || '').toUpperCase() == 'SUBTRACT' ? -1 : 1;
            Date_ = new Date(Date_.getFullYear() + Sign * (parseInt(Parts[4], 10) || 0), Date_.getMonth() + Sign * (parseInt(Parts[3], 10) || 0), Date_.getDate() + Sign * (parseInt(Parts[2], 10) || 0));
            if (Result == null || (UseMin ? Date_ < Result : Date_ > Result)) Result = Date_;
        }
        if (Result != null) {
            Target.value = AL_FormatDate(Result, Target.getAttribute ? Target.getAttribute('data-dateformat') : null);
            UpdateDependantCalendars(DependantID);
        }
    }
}
