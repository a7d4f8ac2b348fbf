namespace WindowsFormsApplication1
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.DAQ1 = new System.Windows.Forms.Label();
            this.DAQ2 = new System.Windows.Forms.Label();
            this.DAQ3 = new System.Windows.Forms.Label();
            this.DAQ4 = new System.Windows.Forms.Label();
            this.DAQ5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.button3 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(544, 119);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(119, 65);
            this.button1.TabIndex = 0;
            this.button1.Text = "Start";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(548, 289);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(114, 70);
            this.button2.TabIndex = 1;
            this.button2.Text = "Stop";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(202, 119);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(137, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "传输速度(0)：0字节每秒";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DAQ1
            // 
            this.DAQ1.AutoSize = true;
            this.DAQ1.Location = new System.Drawing.Point(202, 161);
            this.DAQ1.Name = "DAQ1";
            this.DAQ1.Size = new System.Drawing.Size(29, 12);
            this.DAQ1.TabIndex = 5;
            this.DAQ1.Text = "DAQ1";
            // 
            // DAQ2
            // 
            this.DAQ2.AutoSize = true;
            this.DAQ2.Location = new System.Drawing.Point(202, 204);
            this.DAQ2.Name = "DAQ2";
            this.DAQ2.Size = new System.Drawing.Size(29, 12);
            this.DAQ2.TabIndex = 6;
            this.DAQ2.Text = "DAQ2";
            // 
            // DAQ3
            // 
            this.DAQ3.AutoSize = true;
            this.DAQ3.Location = new System.Drawing.Point(202, 243);
            this.DAQ3.Name = "DAQ3";
            this.DAQ3.Size = new System.Drawing.Size(29, 12);
            this.DAQ3.TabIndex = 7;
            this.DAQ3.Text = "DAQ3";
            // 
            // DAQ4
            // 
            this.DAQ4.AutoSize = true;
            this.DAQ4.Location = new System.Drawing.Point(202, 289);
            this.DAQ4.Name = "DAQ4";
            this.DAQ4.Size = new System.Drawing.Size(29, 12);
            this.DAQ4.TabIndex = 8;
            this.DAQ4.Text = "DAQ4";
            // 
            // DAQ5
            // 
            this.DAQ5.AutoSize = true;
            this.DAQ5.Location = new System.Drawing.Point(202, 332);
            this.DAQ5.Name = "DAQ5";
            this.DAQ5.Size = new System.Drawing.Size(29, 12);
            this.DAQ5.TabIndex = 9;
            this.DAQ5.Text = "DAQ5";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(551, 235);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 10;
            this.label2.Text = "label2";
            // 
            // timer2
            // 
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(543, 36);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(119, 65);
            this.button3.TabIndex = 11;
            this.button3.Text = "initialize";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 418);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.DAQ5);
            this.Controls.Add(this.DAQ4);
            this.Controls.Add(this.DAQ3);
            this.Controls.Add(this.DAQ2);
            this.Controls.Add(this.DAQ1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label DAQ1;
        private System.Windows.Forms.Label DAQ2;
        private System.Windows.Forms.Label DAQ3;
        private System.Windows.Forms.Label DAQ4;
        private System.Windows.Forms.Label DAQ5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Button button3;
    }
}
