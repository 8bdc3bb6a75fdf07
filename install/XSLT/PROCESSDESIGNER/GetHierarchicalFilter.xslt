<?xml version="1.0" encoding="utf-8"?>
<!-- Flat filter XML (FILTERLIST/FILTER with FIELDNAME, OPERATOR, FIELDVALUE, NAVIGATIONPATH,
     ISCASESENSITIVE YES/NO) to the FILTERLIST of a hierarchical SEARCH (EXPRESSION, OPERATOR,
     EXPRESSIONVALUE, ISCASESENSITIVE True/False, FILTERID; a NAVIGATIONPATH 'T.REL[.REL2]' gives
     RELATIONSHIPNAME 'REL[.REL2]'). The caller drops the output's first line. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="no" indent="no"/>

  <xsl:template match="/">
    <xsl:text>&#13;&#10;</xsl:text>
    <FILTERLIST>
      <xsl:for-each select="FILTERLIST/FILTER">
        <FILTER>
          <EXPRESSION><xsl:value-of select="FIELDNAME"/></EXPRESSION>
          <OPERATOR><xsl:value-of select="OPERATOR"/></OPERATOR>
          <EXPRESSIONVALUE><xsl:value-of select="FIELDVALUE"/></EXPRESSIONVALUE>
          <ISCASESENSITIVE>
            <xsl:choose>
              <xsl:when test="ISCASESENSITIVE = 'YES' or ISCASESENSITIVE = 'True' or ISCASESENSITIVE = 'TRUE'">True</xsl:when>
              <xsl:otherwise>False</xsl:otherwise>
            </xsl:choose>
          </ISCASESENSITIVE>
          <FILTERID><xsl:value-of select="position()"/></FILTERID>
          <xsl:if test="contains(NAVIGATIONPATH, '.')">
            <RELATIONSHIPNAME><xsl:value-of select="substring-after(NAVIGATIONPATH, '.')"/></RELATIONSHIPNAME>
          </xsl:if>
        </FILTER>
      </xsl:for-each>
    </FILTERLIST>
  </xsl:template>
</xsl:stylesheet>
