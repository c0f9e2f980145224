using System;
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class Ifs
{
    
    private IfsMatrix[] matricesField;
    
    private string nameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("Matrix", IsNullable=false)]
    public IfsMatrix[] Matrices
    {
        get
        {
            return this.matricesField;
        }
        set
        {
            this.matricesField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name
    {
        get
        {
            return this.nameField;
        }
        set
        {
            this.nameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class IfsMatrix
{
    
    private float aField;
    
    private float bField;
    
    private float cField;
    
    private float dField;
    
    private float eField;
    
    private float fField;
    
    private float pField;
    
    private System.Windows.Media.Color colorField;
    
    /// <remarks/>
    public float A
    {
        get
        {
            return this.aField;
        }
        set
        {
            this.aField = value;
        }
    }
    
    /// <remarks/>
    public float B
    {
        get
        {
            return this.bField;
        }
        set
        {
            this.bField = value;
        }
    }
    
    /// <remarks/>
    public float C
    {
        get
        {
            return this.cField;
        }
        set
        {
            this.cField = value;
        }
    }
    
    /// <remarks/>
    public float D
    {
        get
        {
            return this.dField;
        }
        set
        {
            this.dField = value;
        }
    }
    
    /// <remarks/>
    public float E
    {
        get
        {
            return this.eField;
        }
        set
        {
            this.eField = value;
        }
    }
    
    /// <remarks/>
    public float F
    {
        get
        {
            return this.fField;
        }
        set
        {
            this.fField = value;
        }
    }
    
    /// <remarks/>
    public float P
    {
        get
        {
            return this.pField;
        }
        set
        {
            this.pField = value;
        }
    }
    
    /// <remarks/>
    public System.Windows.Media.Color MatrixColor
    {
        get
        {
            return this.colorField;
        }
        set
        {
            this.colorField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class Polygon
{
    
    private PolygonVertex[] vertexField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Vertex")]
    public PolygonVertex[] Vertex
    {
        get
        {
            return this.vertexField;
        }
        set
        {
            this.vertexField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class PolygonVertex
{
    
    private float xField;
    
    private float yField;
    
    /// <remarks/>
    public float X
    {
        get
        {
            return this.xField;
        }
        set
        {
            this.xField = value;
        }
    }
    
    /// <remarks/>
    public float Y
    {
        get
        {
            return this.yField;
        }
        set
        {
            this.yField = value;
        }
    }
}
