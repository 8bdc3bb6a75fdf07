<?xml version="1.0" encoding="utf-8"?>
<!-- Stored form to designer form of a package definition (the reverse of Set_PackageXSLT):
     Package becomes PACKAGEDEFINITION/PACKAGE (the root the package list reads), WorkflowProcesses
     and WorkflowProcess become WORKFLOWPROCESSES and WORKFLOWPROCESS (their Id/Name/CurrentVersion
     attributes are dropped: the designer form carries them as child elements); a stored package's
     PACKAGEDEFINITIONID goes into its PACKAGE; everything else is kept as it is. Applied to the whole
     package, its process list or one process. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" indent="no"/>

  <xsl:template match="Package">
    <PACKAGEDEFINITION><PACKAGE>
      <xsl:copy-of select="../../PACKAGEDEFINITIONID"/>
      <xsl:apply-templates select="node()"/>
    </PACKAGE></PACKAGEDEFINITION>
  </xsl:template>

  <xsl:template match="WorkflowProcesses">
    <WORKFLOWPROCESSES>
      <xsl:apply-templates select="node()"/>
    </WORKFLOWPROCESSES>
  </xsl:template>

  <xsl:template match="WorkflowProcess">
    <WORKFLOWPROCESS>
      <xsl:apply-templates select="node()"/>
    </WORKFLOWPROCESS>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
