-- Tables of the timekeeping task, with the default settings rows (PostgreSQL).
CREATE TABLE Sys_System_Var (
    Var_Name varchar(100) PRIMARY KEY,
    Var_Value text
);
INSERT INTO Sys_System_Var (Var_Name, Var_Value) VALUES
    ('Auto_Send_Email', 'False'),
    ('Send_Email_Day_Next', 'False'),
    ('Auto_Send_Email_Week_End', ''),
    ('TIME_TK_GET_DATA_DIFFERENCE', 'True'),
    ('TIME_TK_IS_CLOSE_PERIOD', 'False'),
    ('SendMail_SBJ', 'Bảng chấm công'),
    ('SendMail_BODY', 'Kính gửi anh/chị, dữ liệu chấm công của anh/chị như sau:');

CREATE TABLE Sys_Form_Title (
    Form_Name varchar(100) NOT NULL,
    Title_Key varchar(200) NOT NULL,
    Title_Text text,
    PRIMARY KEY (Form_Name, Title_Key)
);
INSERT INTO Sys_Form_Title (Form_Name, Title_Key, Title_Text) VALUES
    ('SERVICE', 'THK_REGISTER_DATA.OPTION.SERVICE', 'Dịch vụ chấm công: thiết bị '),
    ('SERVICE', 'THK_REGISTER_DATA.OPTION.DEVICE_NAME', ': ');

CREATE TABLE Dm_Time_Device (
    Dm_Time_Device_Id varchar(50) PRIMARY KEY,
    Device_Name varchar(200),
    IP varchar(100),
    Port integer
);

CREATE TABLE Hr_Employee (
    Employee_Id varchar(50) PRIMARY KEY,
    Employee_Name varchar(200),
    Email varchar(200),
    Organization_Id varchar(50),
    Pr_Organization_Id varchar(50)
);

CREATE TABLE Hr_Time_Data (
    Dm_Time_Device_Id varchar(50) NOT NULL,
    Employee_Id varchar(50) NOT NULL,
    Time_Check timestamp NOT NULL,
    UNIQUE (Dm_Time_Device_Id, Employee_Id, Time_Check)
);

CREATE TABLE Hr_Time_Work (
    Service_Type varchar(50) NOT NULL,
    IsApply_Overday boolean NOT NULL DEFAULT false,
    IsApply_Weekendday boolean NOT NULL DEFAULT false
);
INSERT INTO Hr_Time_Work (Service_Type, IsApply_Overday, IsApply_Weekendday) VALUES ('TIMEKEEPING', false, false);

CREATE TABLE Hr_Time_Work_Type (
    Time_Work_Type_Id varchar(50) PRIMARY KEY,
    Time_In time NOT NULL,
    Time_Out time NOT NULL
);
INSERT INTO Hr_Time_Work_Type (Time_Work_Type_Id, Time_In, Time_Out) VALUES ('HC', '08:00', '17:00');

CREATE TABLE Hr_Time_Work_V4 (
    Employee_Id varchar(50) NOT NULL,
    Work_Date date NOT NULL,
    Time_Work_Type_Id varchar(50),
    Time_In timestamp,
    Time_Out timestamp,
    Work_Minutes integer NOT NULL DEFAULT 0,
    Labor_Difference integer NOT NULL DEFAULT 0,
    PRIMARY KEY (Employee_Id, Work_Date)
);

CREATE TABLE Hr_Holiday (
    Holiday_Date date PRIMARY KEY
);

CREATE TABLE Hr_Notifications_Config (
    Email varchar(200) NOT NULL
);

CREATE TABLE Hr_Calculate_Timer_Log (
    Id serial PRIMARY KEY,
    Date_Start timestamp,
    Date_End timestamp,
    Machine_Name varchar(200),
    Client_IP varchar(100),
    Message text,
    Send_Email_Error text,
    Error_Text text,
    Log_Text text
);
