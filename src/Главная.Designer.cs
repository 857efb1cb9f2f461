namespace Egais_Master
{
    partial class Главная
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Главная));
            this.labelБесплатныеФункции = new System.Windows.Forms.Label();
            this.labelНастройки = new System.Windows.Forms.Label();
            this.ЛицензияНаПрограмму = new System.Windows.Forms.Label();
            this.labelНастройкаСвязиСУТМ = new System.Windows.Forms.Label();
            this.labelИнформация = new System.Windows.Forms.Label();
            this.panelFree = new System.Windows.Forms.Panel();
            this.labelУтилиты = new System.Windows.Forms.Label();
            this.richTextBoxИнформация = new System.Windows.Forms.RichTextBox();
            this.labelОстатки2го_регистра = new System.Windows.Forms.Label();
            this.labelОстатки1го_регистра = new System.Windows.Forms.Label();
            this.labelНеотработанныеТТН = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.labelПереносВЛоб = new System.Windows.Forms.Label();
            this.labelСправочники = new System.Windows.Forms.Label();
            this.labelПереотправкаТТН = new System.Windows.Forms.Label();
            this.labelПересортицаРег2 = new System.Windows.Forms.Label();
            this.labelПриемкаТТН = new System.Windows.Forms.Label();
            this.labelТТН = new System.Windows.Forms.Label();
            this.labelГашениеОтрицательных2гоРегистра = new System.Windows.Forms.Label();
            this.labelОтрицательные2гоРегистра = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelИнвентаризация = new System.Windows.Forms.Label();
            this.labelМарки = new System.Windows.Forms.Label();
            this.panelFUNC = new System.Windows.Forms.Panel();
            this.labelОтвязкаМарок = new System.Windows.Forms.Label();
            this.labelАнализ1го3 = new System.Windows.Forms.Label();
            this.label3рег = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelИнвентКрепШТ = new System.Windows.Forms.Label();
            this.labelОткрытьРедакторы = new System.Windows.Forms.Label();
            this.labelКонтактыИСправка = new System.Windows.Forms.Label();
            this.labelПомощь = new System.Windows.Forms.Label();
            this.labelЗагрузитьИз1С = new System.Windows.Forms.Label();
            this.labelСписаниеРег2 = new System.Windows.Forms.Label();
            this.label2рег = new System.Windows.Forms.Label();
            this.labelСписаниеРег1 = new System.Windows.Forms.Label();
            this.labelРегистр1 = new System.Windows.Forms.Label();
            this.labelПересорт = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelPay1 = new System.Windows.Forms.Panel();
            this.panelPay2 = new System.Windows.Forms.Panel();
            this.panelFree.SuspendLayout();
            this.panelFUNC.SuspendLayout();
            this.panelPay1.SuspendLayout();
            this.panelPay2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelБесплатныеФункции
            // 
            this.labelБесплатныеФункции.AutoSize = true;
            this.labelБесплатныеФункции.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelБесплатныеФункции.ForeColor = System.Drawing.Color.Blue;
            this.labelБесплатныеФункции.Location = new System.Drawing.Point(15, 135);
            this.labelБесплатныеФункции.Name = "labelБесплатныеФункции";
            this.labelБесплатныеФункции.Size = new System.Drawing.Size(245, 25);
            this.labelБесплатныеФункции.TabIndex = 71;
            this.labelБесплатныеФункции.Text = "Бесплатные функции";
            // 
            // labelНастройки
            // 
            this.labelНастройки.AutoSize = true;
            this.labelНастройки.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelНастройки.ForeColor = System.Drawing.Color.Blue;
            this.labelНастройки.Location = new System.Drawing.Point(15, 15);
            this.labelНастройки.Name = "labelНастройки";
            this.labelНастройки.Size = new System.Drawing.Size(128, 25);
            this.labelНастройки.TabIndex = 72;
            this.labelНастройки.Text = "Настройки";
            // 
            // ЛицензияНаПрограмму
            // 
            this.ЛицензияНаПрограмму.AutoSize = true;
            this.ЛицензияНаПрограмму.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ЛицензияНаПрограмму.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.ЛицензияНаПрограмму.ForeColor = System.Drawing.Color.Black;
            this.ЛицензияНаПрограмму.Location = new System.Drawing.Point(15, 95);
            this.ЛицензияНаПрограмму.Name = "ЛицензияНаПрограмму";
            this.ЛицензияНаПрограмму.Size = new System.Drawing.Size(211, 20);
            this.ЛицензияНаПрограмму.TabIndex = 74;
            this.ЛицензияНаПрограмму.Text = "Лицензия на программу";
            this.ЛицензияНаПрограмму.Click += new System.EventHandler(this.label11_Click);
            // 
            // labelНастройкаСвязиСУТМ
            // 
            this.labelНастройкаСвязиСУТМ.AutoSize = true;
            this.labelНастройкаСвязиСУТМ.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelНастройкаСвязиСУТМ.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelНастройкаСвязиСУТМ.ForeColor = System.Drawing.Color.Black;
            this.labelНастройкаСвязиСУТМ.Location = new System.Drawing.Point(15, 55);
            this.labelНастройкаСвязиСУТМ.Name = "labelНастройкаСвязиСУТМ";
            this.labelНастройкаСвязиСУТМ.Size = new System.Drawing.Size(207, 20);
            this.labelНастройкаСвязиСУТМ.TabIndex = 73;
            this.labelНастройкаСвязиСУТМ.Text = "Настройки связи с УТМ";
            this.labelНастройкаСвязиСУТМ.Click += new System.EventHandler(this.label12_Click);
            // 
            // labelИнформация
            // 
            this.labelИнформация.AutoSize = true;
            this.labelИнформация.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelИнформация.ForeColor = System.Drawing.Color.Blue;
            this.labelИнформация.Location = new System.Drawing.Point(15, 333);
            this.labelИнформация.Name = "labelИнформация";
            this.labelИнформация.Size = new System.Drawing.Size(152, 25);
            this.labelИнформация.TabIndex = 110;
            this.labelИнформация.Text = "Информация";
            // 
            // panelFree
            // 
            this.panelFree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.panelFree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelFree.Controls.Add(this.labelУтилиты);
            this.panelFree.Controls.Add(this.richTextBoxИнформация);
            this.panelFree.Controls.Add(this.labelОстатки2го_регистра);
            this.panelFree.Controls.Add(this.labelИнформация);
            this.panelFree.Controls.Add(this.labelОстатки1го_регистра);
            this.panelFree.Controls.Add(this.labelНеотработанныеТТН);
            this.panelFree.Controls.Add(this.labelНастройки);
            this.panelFree.Controls.Add(this.labelНастройкаСвязиСУТМ);
            this.panelFree.Controls.Add(this.ЛицензияНаПрограмму);
            this.panelFree.Controls.Add(this.labelБесплатныеФункции);
            this.panelFree.Location = new System.Drawing.Point(12, 12);
            this.panelFree.Name = "panelFree";
            this.panelFree.Size = new System.Drawing.Size(349, 551);
            this.panelFree.TabIndex = 96;
            // 
            // labelУтилиты
            // 
            this.labelУтилиты.AutoSize = true;
            this.labelУтилиты.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelУтилиты.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelУтилиты.ForeColor = System.Drawing.Color.Black;
            this.labelУтилиты.Location = new System.Drawing.Point(16, 294);
            this.labelУтилиты.Name = "labelУтилиты";
            this.labelУтилиты.Size = new System.Drawing.Size(165, 20);
            this.labelУтилиты.TabIndex = 112;
            this.labelУтилиты.Text = "Утилиты и отчеты";
            this.labelУтилиты.Click += new System.EventHandler(this.labelУтилиты_Click);
            // 
            // richTextBoxИнформация
            // 
            this.richTextBoxИнформация.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.richTextBoxИнформация.BackColor = System.Drawing.Color.White;
            this.richTextBoxИнформация.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxИнформация.Location = new System.Drawing.Point(20, 371);
            this.richTextBoxИнформация.Name = "richTextBoxИнформация";
            this.richTextBoxИнформация.ReadOnly = true;
            this.richTextBoxИнформация.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBoxИнформация.Size = new System.Drawing.Size(310, 160);
            this.richTextBoxИнформация.TabIndex = 111;
            this.richTextBoxИнформация.Text = "";
            // 
            // labelОстатки2го_регистра
            // 
            this.labelОстатки2го_регистра.AutoSize = true;
            this.labelОстатки2го_регистра.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelОстатки2го_регистра.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelОстатки2го_регистра.ForeColor = System.Drawing.Color.Black;
            this.labelОстатки2го_регистра.Location = new System.Drawing.Point(15, 255);
            this.labelОстатки2го_регистра.Name = "labelОстатки2го_регистра";
            this.labelОстатки2го_регистра.Size = new System.Drawing.Size(177, 20);
            this.labelОстатки2го_регистра.TabIndex = 77;
            this.labelОстатки2го_регистра.Text = "Остатки 2 регистра";
            this.labelОстатки2го_регистра.Click += new System.EventHandler(this.labelОстатки2го_регистра_Click);
            // 
            // labelОстатки1го_регистра
            // 
            this.labelОстатки1го_регистра.AutoSize = true;
            this.labelОстатки1го_регистра.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelОстатки1го_регистра.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelОстатки1го_регистра.ForeColor = System.Drawing.Color.Black;
            this.labelОстатки1го_регистра.Location = new System.Drawing.Point(15, 215);
            this.labelОстатки1го_регистра.Name = "labelОстатки1го_регистра";
            this.labelОстатки1го_регистра.Size = new System.Drawing.Size(177, 20);
            this.labelОстатки1го_регистра.TabIndex = 76;
            this.labelОстатки1го_регистра.Text = "Остатки 1 регистра";
            this.labelОстатки1го_регистра.Click += new System.EventHandler(this.labelОстатки1го_регистра_Click);
            // 
            // labelНеотработанныеТТН
            // 
            this.labelНеотработанныеТТН.AutoSize = true;
            this.labelНеотработанныеТТН.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelНеотработанныеТТН.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelНеотработанныеТТН.ForeColor = System.Drawing.Color.Black;
            this.labelНеотработанныеТТН.Location = new System.Drawing.Point(15, 175);
            this.labelНеотработанныеТТН.Name = "labelНеотработанныеТТН";
            this.labelНеотработанныеТТН.Size = new System.Drawing.Size(192, 20);
            this.labelНеотработанныеТТН.TabIndex = 75;
            this.labelНеотработанныеТТН.Text = "Неотработанные ТТН";
            this.labelНеотработанныеТТН.Click += new System.EventHandler(this.labelНеотработанныеТТН_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 30000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // labelПереносВЛоб
            // 
            this.labelПереносВЛоб.AutoSize = true;
            this.labelПереносВЛоб.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelПереносВЛоб.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelПереносВЛоб.ForeColor = System.Drawing.Color.Black;
            this.labelПереносВЛоб.Location = new System.Drawing.Point(3, 47);
            this.labelПереносВЛоб.Name = "labelПереносВЛоб";
            this.labelПереносВЛоб.Size = new System.Drawing.Size(435, 20);
            this.labelПереносВЛоб.TabIndex = 88;
            this.labelПереносВЛоб.Text = "Перенос в лоб c 1го, определение типа справки 2";
            this.labelПереносВЛоб.Click += new System.EventHandler(this.labelПереносВЛоб_Click);
            // 
            // labelСправочники
            // 
            this.labelСправочники.AutoSize = true;
            this.labelСправочники.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelСправочники.ForeColor = System.Drawing.Color.Blue;
            this.labelСправочники.Location = new System.Drawing.Point(15, 455);
            this.labelСправочники.Name = "labelСправочники";
            this.labelСправочники.Size = new System.Drawing.Size(155, 25);
            this.labelСправочники.TabIndex = 62;
            this.labelСправочники.Text = "Справочники";
            // 
            // labelПереотправкаТТН
            // 
            this.labelПереотправкаТТН.AutoSize = true;
            this.labelПереотправкаТТН.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelПереотправкаТТН.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelПереотправкаТТН.ForeColor = System.Drawing.Color.Black;
            this.labelПереотправкаТТН.Location = new System.Drawing.Point(15, 95);
            this.labelПереотправкаТТН.Name = "labelПереотправкаТТН";
            this.labelПереотправкаТТН.Size = new System.Drawing.Size(169, 20);
            this.labelПереотправкаТТН.TabIndex = 109;
            this.labelПереотправкаТТН.Text = "Переотправка ТТН";
            this.labelПереотправкаТТН.Click += new System.EventHandler(this.labelПереотправкаТТН_Click);
            // 
            // labelПересортицаРег2
            // 
            this.labelПересортицаРег2.AutoSize = true;
            this.labelПересортицаРег2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelПересортицаРег2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelПересортицаРег2.ForeColor = System.Drawing.Color.Black;
            this.labelПересортицаРег2.Location = new System.Drawing.Point(3, 127);
            this.labelПересортицаРег2.Name = "labelПересортицаРег2";
            this.labelПересортицаРег2.Size = new System.Drawing.Size(303, 20);
            this.labelПересортицаРег2.TabIndex = 107;
            this.labelПересортицаРег2.Text = "Мастер пересортицы 2го регистра";
            this.labelПересортицаРег2.Click += new System.EventHandler(this.label20_Click);
            // 
            // labelПриемкаТТН
            // 
            this.labelПриемкаТТН.AutoSize = true;
            this.labelПриемкаТТН.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelПриемкаТТН.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelПриемкаТТН.ForeColor = System.Drawing.Color.Black;
            this.labelПриемкаТТН.Location = new System.Drawing.Point(15, 55);
            this.labelПриемкаТТН.Name = "labelПриемкаТТН";
            this.labelПриемкаТТН.Size = new System.Drawing.Size(186, 20);
            this.labelПриемкаТТН.TabIndex = 112;
            this.labelПриемкаТТН.Text = "Слепая приемка ТТН";
            this.labelПриемкаТТН.Click += new System.EventHandler(this.labelПриемкаТТН_Click);
            // 
            // labelТТН
            // 
            this.labelТТН.AutoSize = true;
            this.labelТТН.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelТТН.ForeColor = System.Drawing.Color.Blue;
            this.labelТТН.Location = new System.Drawing.Point(15, 15);
            this.labelТТН.Name = "labelТТН";
            this.labelТТН.Size = new System.Drawing.Size(56, 25);
            this.labelТТН.TabIndex = 113;
            this.labelТТН.Text = "ТТН";
            // 
            // labelГашениеОтрицательных2гоРегистра
            // 
            this.labelГашениеОтрицательных2гоРегистра.AutoSize = true;
            this.labelГашениеОтрицательных2гоРегистра.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelГашениеОтрицательных2гоРегистра.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelГашениеОтрицательных2гоРегистра.ForeColor = System.Drawing.Color.Black;
            this.labelГашениеОтрицательных2гоРегистра.Location = new System.Drawing.Point(3, 87);
            this.labelГашениеОтрицательных2гоРегистра.Name = "labelГашениеОтрицательных2гоРегистра";
            this.labelГашениеОтрицательных2гоРегистра.Size = new System.Drawing.Size(300, 20);
            this.labelГашениеОтрицательных2гоРегистра.TabIndex = 115;
            this.labelГашениеОтрицательных2гоРегистра.Text = "Групповой перенос с 1го регистра";
            this.labelГашениеОтрицательных2гоРегистра.Click += new System.EventHandler(this.labelГашениеОтрицательных2гоРегистра_Click);
            // 
            // labelОтрицательные2гоРегистра
            // 
            this.labelОтрицательные2гоРегистра.AutoSize = true;
            this.labelОтрицательные2гоРегистра.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelОтрицательные2гоРегистра.ForeColor = System.Drawing.Color.Blue;
            this.labelОтрицательные2гоРегистра.Location = new System.Drawing.Point(3, 7);
            this.labelОтрицательные2гоРегистра.Name = "labelОтрицательные2гоРегистра";
            this.labelОтрицательные2гоРегистра.Size = new System.Drawing.Size(329, 25);
            this.labelОтрицательные2гоРегистра.TabIndex = 116;
            this.labelОтрицательные2гоРегистра.Text = "Отрицательные 2го регистра";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.label5.ForeColor = System.Drawing.Color.Black;
            this.label5.Location = new System.Drawing.Point(293, 95);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(158, 20);
            this.label5.TabIndex = 119;
            this.label5.Text = "Постановка 2 рег";
            this.label5.Visible = false;
            this.label5.Click += new System.EventHandler(this.label5_Click);
            // 
            // labelИнвентаризация
            // 
            this.labelИнвентаризация.AutoSize = true;
            this.labelИнвентаризация.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelИнвентаризация.ForeColor = System.Drawing.Color.Blue;
            this.labelИнвентаризация.Location = new System.Drawing.Point(3, 167);
            this.labelИнвентаризация.Name = "labelИнвентаризация";
            this.labelИнвентаризация.Size = new System.Drawing.Size(192, 25);
            this.labelИнвентаризация.TabIndex = 121;
            this.labelИнвентаризация.Text = "Инвентаризация";
            // 
            // labelМарки
            // 
            this.labelМарки.AutoSize = true;
            this.labelМарки.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelМарки.ForeColor = System.Drawing.Color.Blue;
            this.labelМарки.Location = new System.Drawing.Point(520, 15);
            this.labelМарки.Name = "labelМарки";
            this.labelМарки.Size = new System.Drawing.Size(193, 25);
            this.labelМарки.TabIndex = 123;
            this.labelМарки.Text = "Марки 1 регистр";
            // 
            // panelFUNC
            // 
            this.panelFUNC.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelFUNC.AutoScroll = true;
            this.panelFUNC.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelFUNC.Controls.Add(this.panelPay2);
            this.panelFUNC.Controls.Add(this.panelPay1);
            this.panelFUNC.Controls.Add(this.labelОткрытьРедакторы);
            this.panelFUNC.Controls.Add(this.labelКонтактыИСправка);
            this.panelFUNC.Controls.Add(this.labelПомощь);
            this.panelFUNC.Controls.Add(this.labelЗагрузитьИз1С);
            this.panelFUNC.Controls.Add(this.labelПересорт);
            this.panelFUNC.Controls.Add(this.label1);
            this.panelFUNC.Controls.Add(this.labelМарки);
            this.panelFUNC.Controls.Add(this.label5);
            this.panelFUNC.Controls.Add(this.labelТТН);
            this.panelFUNC.Controls.Add(this.labelПриемкаТТН);
            this.panelFUNC.Controls.Add(this.labelПереотправкаТТН);
            this.panelFUNC.Controls.Add(this.labelСправочники);
            this.panelFUNC.Location = new System.Drawing.Point(385, 12);
            this.panelFUNC.Name = "panelFUNC";
            this.panelFUNC.Size = new System.Drawing.Size(766, 551);
            this.panelFUNC.TabIndex = 97;
            // 
            // labelОтвязкаМарок
            // 
            this.labelОтвязкаМарок.AutoSize = true;
            this.labelОтвязкаМарок.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelОтвязкаМарок.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelОтвязкаМарок.ForeColor = System.Drawing.Color.Black;
            this.labelОтвязкаМарок.Location = new System.Drawing.Point(11, 243);
            this.labelОтвязкаМарок.Name = "labelОтвязкаМарок";
            this.labelОтвязкаМарок.Size = new System.Drawing.Size(136, 20);
            this.labelОтвязкаМарок.TabIndex = 145;
            this.labelОтвязкаМарок.Text = "Отвязка марок";
            this.labelОтвязкаМарок.Click += new System.EventHandler(this.labelОтвязкаМарок_Click);
            // 
            // labelАнализ1го3
            // 
            this.labelАнализ1го3.AutoSize = true;
            this.labelАнализ1го3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelАнализ1го3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelАнализ1го3.ForeColor = System.Drawing.Color.Black;
            this.labelАнализ1го3.Location = new System.Drawing.Point(11, 203);
            this.labelАнализ1го3.Name = "labelАнализ1го3";
            this.labelАнализ1го3.Size = new System.Drawing.Size(200, 20);
            this.labelАнализ1го3.TabIndex = 144;
            this.labelАнализ1го3.Text = "х Анализ расхождений";
            // 
            // label3рег
            // 
            this.label3рег.AutoSize = true;
            this.label3рег.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3рег.ForeColor = System.Drawing.Color.Blue;
            this.label3рег.Location = new System.Drawing.Point(11, 163);
            this.label3рег.Name = "label3рег";
            this.label3рег.Size = new System.Drawing.Size(116, 25);
            this.label3рег.TabIndex = 143;
            this.label3рег.Text = "3 регистр";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Location = new System.Drawing.Point(3, 287);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(161, 20);
            this.label3.TabIndex = 141;
            this.label3.Text = "х Пивные напитки";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(3, 247);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(362, 20);
            this.label2.TabIndex = 140;
            this.label2.Text = "х Крепкий розливной алкоголь (общепит)";
            // 
            // labelИнвентКрепШТ
            // 
            this.labelИнвентКрепШТ.AutoSize = true;
            this.labelИнвентКрепШТ.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelИнвентКрепШТ.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelИнвентКрепШТ.ForeColor = System.Drawing.Color.Black;
            this.labelИнвентКрепШТ.Location = new System.Drawing.Point(3, 207);
            this.labelИнвентКрепШТ.Name = "labelИнвентКрепШТ";
            this.labelИнвентКрепШТ.Size = new System.Drawing.Size(242, 20);
            this.labelИнвентКрепШТ.TabIndex = 139;
            this.labelИнвентКрепШТ.Text = "Крепкий штучный алкоголь";
            this.labelИнвентКрепШТ.Click += new System.EventHandler(this.labelИнвентКрепШТ_Click);
            // 
            // labelОткрытьРедакторы
            // 
            this.labelОткрытьРедакторы.AutoSize = true;
            this.labelОткрытьРедакторы.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelОткрытьРедакторы.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelОткрытьРедакторы.ForeColor = System.Drawing.Color.Black;
            this.labelОткрытьРедакторы.Location = new System.Drawing.Point(15, 495);
            this.labelОткрытьРедакторы.Name = "labelОткрытьРедакторы";
            this.labelОткрытьРедакторы.Size = new System.Drawing.Size(181, 20);
            this.labelОткрытьРедакторы.TabIndex = 137;
            this.labelОткрытьРедакторы.Text = "Открыть редакторы";
            this.labelОткрытьРедакторы.Click += new System.EventHandler(this.label2_Click);
            // 
            // labelКонтактыИСправка
            // 
            this.labelКонтактыИСправка.AutoSize = true;
            this.labelКонтактыИСправка.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelКонтактыИСправка.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelКонтактыИСправка.ForeColor = System.Drawing.Color.Black;
            this.labelКонтактыИСправка.Location = new System.Drawing.Point(520, 495);
            this.labelКонтактыИСправка.Name = "labelКонтактыИСправка";
            this.labelКонтактыИСправка.Size = new System.Drawing.Size(182, 20);
            this.labelКонтактыИСправка.TabIndex = 136;
            this.labelКонтактыИСправка.Text = "Справка и Контакты";
            this.labelКонтактыИСправка.Click += new System.EventHandler(this.labelКонтактыИСправка_Click);
            // 
            // labelПомощь
            // 
            this.labelПомощь.AutoSize = true;
            this.labelПомощь.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelПомощь.ForeColor = System.Drawing.Color.Blue;
            this.labelПомощь.Location = new System.Drawing.Point(520, 455);
            this.labelПомощь.Name = "labelПомощь";
            this.labelПомощь.Size = new System.Drawing.Size(100, 25);
            this.labelПомощь.TabIndex = 134;
            this.labelПомощь.Text = "Помощь";
            // 
            // labelЗагрузитьИз1С
            // 
            this.labelЗагрузитьИз1С.AutoSize = true;
            this.labelЗагрузитьИз1С.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelЗагрузитьИз1С.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelЗагрузитьИз1С.ForeColor = System.Drawing.Color.Black;
            this.labelЗагрузитьИз1С.Location = new System.Drawing.Point(520, 95);
            this.labelЗагрузитьИз1С.Name = "labelЗагрузитьИз1С";
            this.labelЗагрузитьИз1С.Size = new System.Drawing.Size(147, 20);
            this.labelЗагрузитьИз1С.TabIndex = 133;
            this.labelЗагрузитьИз1С.Text = "Загрузить из 1С";
            this.labelЗагрузитьИз1С.Click += new System.EventHandler(this.labelЗагрузитьИз1С_Click);
            // 
            // labelСписаниеРег2
            // 
            this.labelСписаниеРег2.AutoSize = true;
            this.labelСписаниеРег2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelСписаниеРег2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelСписаниеРег2.ForeColor = System.Drawing.Color.Black;
            this.labelСписаниеРег2.Location = new System.Drawing.Point(11, 123);
            this.labelСписаниеРег2.Name = "labelСписаниеРег2";
            this.labelСписаниеРег2.Size = new System.Drawing.Size(187, 20);
            this.labelСписаниеРег2.TabIndex = 132;
            this.labelСписаниеРег2.Text = "Списание 2 регистра";
            this.labelСписаниеРег2.Click += new System.EventHandler(this.labelСписаниеРег2_Click);
            // 
            // label2рег
            // 
            this.label2рег.AutoSize = true;
            this.label2рег.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2рег.ForeColor = System.Drawing.Color.Blue;
            this.label2рег.Location = new System.Drawing.Point(11, 83);
            this.label2рег.Name = "label2рег";
            this.label2рег.Size = new System.Drawing.Size(116, 25);
            this.label2рег.TabIndex = 131;
            this.label2рег.Text = "2 регистр";
            // 
            // labelСписаниеРег1
            // 
            this.labelСписаниеРег1.AutoSize = true;
            this.labelСписаниеРег1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelСписаниеРег1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelСписаниеРег1.ForeColor = System.Drawing.Color.Black;
            this.labelСписаниеРег1.Location = new System.Drawing.Point(11, 43);
            this.labelСписаниеРег1.Name = "labelСписаниеРег1";
            this.labelСписаниеРег1.Size = new System.Drawing.Size(187, 20);
            this.labelСписаниеРег1.TabIndex = 130;
            this.labelСписаниеРег1.Text = "Списание 1 регистра";
            this.labelСписаниеРег1.Click += new System.EventHandler(this.labelСписаниеРег1_Click);
            // 
            // labelРегистр1
            // 
            this.labelРегистр1.AutoSize = true;
            this.labelРегистр1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelРегистр1.ForeColor = System.Drawing.Color.Blue;
            this.labelРегистр1.Location = new System.Drawing.Point(11, 3);
            this.labelРегистр1.Name = "labelРегистр1";
            this.labelРегистр1.Size = new System.Drawing.Size(116, 25);
            this.labelРегистр1.TabIndex = 129;
            this.labelРегистр1.Text = "1 регистр";
            // 
            // labelПересорт
            // 
            this.labelПересорт.AutoSize = true;
            this.labelПересорт.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelПересорт.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.labelПересорт.ForeColor = System.Drawing.Color.Black;
            this.labelПересорт.Location = new System.Drawing.Point(520, 135);
            this.labelПересорт.Name = "labelПересорт";
            this.labelПересорт.Size = new System.Drawing.Size(157, 20);
            this.labelПересорт.TabIndex = 128;
            this.labelПересорт.Text = "Проверить в УТМ";
            this.labelПересорт.Click += new System.EventHandler(this.labelПересорт_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(520, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(126, 20);
            this.label1.TabIndex = 124;
            this.label1.Text = "Запрос марок";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // panelPay1
            // 
            this.panelPay1.Controls.Add(this.label3);
            this.panelPay1.Controls.Add(this.label2);
            this.panelPay1.Controls.Add(this.labelИнвентКрепШТ);
            this.panelPay1.Controls.Add(this.labelИнвентаризация);
            this.panelPay1.Controls.Add(this.labelОтрицательные2гоРегистра);
            this.panelPay1.Controls.Add(this.labelГашениеОтрицательных2гоРегистра);
            this.panelPay1.Controls.Add(this.labelПересортицаРег2);
            this.panelPay1.Controls.Add(this.labelПереносВЛоб);
            this.panelPay1.Location = new System.Drawing.Point(12, 128);
            this.panelPay1.Name = "panelPay1";
            this.panelPay1.Size = new System.Drawing.Size(448, 317);
            this.panelPay1.TabIndex = 146;
            // 
            // panelPay2
            // 
            this.panelPay2.Controls.Add(this.labelОтвязкаМарок);
            this.panelPay2.Controls.Add(this.labelАнализ1го3);
            this.panelPay2.Controls.Add(this.label3рег);
            this.panelPay2.Controls.Add(this.labelСписаниеРег2);
            this.panelPay2.Controls.Add(this.label2рег);
            this.panelPay2.Controls.Add(this.labelСписаниеРег1);
            this.panelPay2.Controls.Add(this.labelРегистр1);
            this.panelPay2.Location = new System.Drawing.Point(509, 172);
            this.panelPay2.Name = "panelPay2";
            this.panelPay2.Size = new System.Drawing.Size(243, 272);
            this.panelPay2.TabIndex = 147;
            // 
            // Главная
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1163, 575);
            this.Controls.Add(this.panelFUNC);
            this.Controls.Add(this.panelFree);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Главная";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Главное меню v4";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Главная_FormClosed);
            this.Shown += new System.EventHandler(this.Главная_Shown);
            this.panelFree.ResumeLayout(false);
            this.panelFree.PerformLayout();
            this.panelFUNC.ResumeLayout(false);
            this.panelFUNC.PerformLayout();
            this.panelPay1.ResumeLayout(false);
            this.panelPay1.PerformLayout();
            this.panelPay2.ResumeLayout(false);
            this.panelPay2.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label labelБесплатныеФункции;
        private System.Windows.Forms.Label labelНастройки;
        private System.Windows.Forms.Label ЛицензияНаПрограмму;
        private System.Windows.Forms.Label labelНастройкаСвязиСУТМ;
        private System.Windows.Forms.Label labelИнформация;
        private System.Windows.Forms.Label labelОстатки2го_регистра;
        private System.Windows.Forms.Label labelОстатки1го_регистра;
        private System.Windows.Forms.Label labelНеотработанныеТТН;
        public System.Windows.Forms.Panel panelFree;
        public System.Windows.Forms.Timer timer1;
        public System.Windows.Forms.RichTextBox richTextBoxИнформация;
        private System.Windows.Forms.Label labelУтилиты;
        private System.Windows.Forms.Label labelПереносВЛоб;
        private System.Windows.Forms.Label labelСправочники;
        private System.Windows.Forms.Label labelПереотправкаТТН;
        private System.Windows.Forms.Label labelПересортицаРег2;
        private System.Windows.Forms.Label labelПриемкаТТН;
        private System.Windows.Forms.Label labelТТН;
        private System.Windows.Forms.Label labelГашениеОтрицательных2гоРегистра;
        private System.Windows.Forms.Label labelОтрицательные2гоРегистра;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelИнвентаризация;
        private System.Windows.Forms.Label labelМарки;
        public System.Windows.Forms.Panel panelFUNC;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelПересорт;
        private System.Windows.Forms.Label labelРегистр1;
        private System.Windows.Forms.Label labelСписаниеРег1;
        private System.Windows.Forms.Label label2рег;
        private System.Windows.Forms.Label labelСписаниеРег2;
        private System.Windows.Forms.Label labelЗагрузитьИз1С;
        private System.Windows.Forms.Label labelПомощь;
        private System.Windows.Forms.Label labelКонтактыИСправка;
        private System.Windows.Forms.Label labelОткрытьРедакторы;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelИнвентКрепШТ;
        private System.Windows.Forms.Label labelАнализ1го3;
        private System.Windows.Forms.Label label3рег;
        private System.Windows.Forms.Label labelОтвязкаМарок;
        private System.Windows.Forms.Panel panelPay1;
        private System.Windows.Forms.Panel panelPay2;
    }
}
