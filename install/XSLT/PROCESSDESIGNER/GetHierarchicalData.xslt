<?xml version="1.0" encoding="utf-8"?>
<!-- Association XML to hierarchical SEARCH: the root element names the target entity
     (@TargetEntityType its object type, @GetAllFacets SEARCHALLFACETS); its plain children are
     the fields to select (none: all fields; @FileRequired kept), its children with
     Type/TYPE='RELATION' become nested RELATIONSHIPs, read the same way from the related entity
     element they hold (or from themselves when they hold only field names). The caller drops
     the output's first line, so the SEARCH starts on the second. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="no" indent="no"/>

  <xsl:template match="/">
    <xsl:text>&#13;&#10;</xsl:text>
    <xsl:for-each select="*">
      <SEARCH>
        <TARGETOBJECT><xsl:value-of select="local-name()"/></TARGETOBJECT>
        <TARGETOBJECTTYPE>
          <xsl:choose>
            <xsl:when test="@TargetEntityType != ''"><xsl:value-of select="@TargetEntityType"/></xsl:when>
            <xsl:otherwise>ENTITY</xsl:otherwise>
          </xsl:choose>
        </TARGETOBJECTTYPE>
        <SEARCHALLFACETS>
          <xsl:choose>
            <xsl:when test="@GetAllFacets = 'TRUE'">TRUE</xsl:when>
            <xsl:otherwise>FALSE</xsl:otherwise>
          </xsl:choose>
        </SEARCHALLFACETS>
        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
        <TARGETENTITY>
          <xsl:call-template name="EntityBody"/>
        </TARGETENTITY>
      </SEARCH>
    </xsl:for-each>
  </xsl:template>

  <xsl:template name="EntityBody">
    <xsl:variable name="fields" select="*[not(@Type = 'RELATION' or @TYPE = 'RELATION')]"/>
    <xsl:if test="$fields">
      <SELECTLIST>
        <xsl:for-each select="$fields">
          <EXPRESSION>
            <FIELDNAME>
              <xsl:copy-of select="@FileRequired"/>
              <xsl:value-of select="local-name()"/>
            </FIELDNAME>
            <ALIAS><xsl:value-of select="local-name()"/></ALIAS>
          </EXPRESSION>
        </xsl:for-each>
      </SELECTLIST>
    </xsl:if>
    <xsl:for-each select="*[@Type = 'RELATION' or @TYPE = 'RELATION']">
      <RELATIONSHIP NAME="{local-name()}">
        <xsl:choose>
          <xsl:when test="*[1]/*">
            <xsl:for-each select="*[1]">
              <xsl:call-template name="EntityBody"/>
            </xsl:for-each>
          </xsl:when>
          <xsl:otherwise>
            <xsl:call-template name="EntityBody"/>
          </xsl:otherwise>
        </xsl:choose>
      </RELATIONSHIP>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
