<?xml version="1.0" encoding="utf-8"?>
<!-- Designer form to stored form of a package definition: PACKAGE, WORKFLOWPROCESSES and
     WORKFLOWPROCESS become the XPDL elements Package, WorkflowProcesses and WorkflowProcess with
     their Id and Name attributes (process Id = WORKFLOWPROCESSID, Name = PROCESSNAME, current
     version unless CURRENTVERSION says otherwise); everything else is kept as it is. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" indent="no"/>

  <xsl:template match="PACKAGE">
    <Package Id="{PACKAGEID}" Name="{PACKAGENAME}">
      <xsl:apply-templates select="node()"/>
    </Package>
  </xsl:template>

  <xsl:template match="WORKFLOWPROCESSES">
    <WorkflowProcesses>
      <xsl:apply-templates select="node()"/>
    </WorkflowProcesses>
  </xsl:template>

  <xsl:template match="WORKFLOWPROCESSES/WORKFLOWPROCESS">
    <WorkflowProcess Id="{WORKFLOWPROCESSID}" Name="{PROCESSNAME}">
      <xsl:attribute name="CurrentVersion">
        <xsl:choose>
          <xsl:when test="CURRENTVERSION = 'No'">No</xsl:when>
          <xsl:otherwise>Yes</xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </WorkflowProcess>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
