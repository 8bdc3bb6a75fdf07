// The client side of ALSpecialCharHandling: the characters that break XML text and attributes
// as hexadecimal references, and back.
var AL_SpecialChars = [['&', '&#x26;'], ['<', '&#x3C;'], ['>', '&#x3E;'], ['"', '&#x22;'], ["'", '&#x27;']];

function EncodeSpecialCharacters(Text) {
    if (Text == null) return Text;
    for (var i = 0; i < AL_SpecialChars.length; i++) {
        Text = Text.split(AL_SpecialChars[i][0]).join(AL_SpecialChars[i][1]);
    }
    return Text;
}

function DecodeSpecialCharacters(Text) {
    if (Text == null) return Text;
    for (var i = AL_SpecialChars.length - 1; i >= 0; i--) {
        Text = Text.split(AL_SpecialChars[i][1]).join(AL_SpecialChars[i][0]);
    }
    return Text;
}
