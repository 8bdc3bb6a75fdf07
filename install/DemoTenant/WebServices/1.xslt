<?xml version="1.0" encoding="utf-8"?>
<!-- Web-service activity 1 of the sample tenant: answers the campaign look-up from the form's data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/FORMDATA">
    <WebServiceOutput>
      <xsl:choose>
        <xsl:when test="normalize-space(Title) = ''">
          <ValidationMessage>A title is needed for the look-up.</ValidationMessage>
        </xsl:when>
        <xsl:otherwise>
          <Lookup><xsl:value-of select="concat('REF-', translate(normalize-space(Title), ' ', '-'))"/></Lookup>
          <LandingPage><xsl:value-of select="concat('/', translate(normalize-space(Title), ' ', '-'))"/></LandingPage>
        </xsl:otherwise>
      </xsl:choose>
    </WebServiceOutput>
  </xsl:template>
</xsl:stylesheet>
